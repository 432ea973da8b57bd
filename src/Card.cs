/*
 * Holds one card's data as a Unity asset created from the Card menu, and passes its range and
 * effect settings to the map controller so the board can highlight where the card may be aimed and
 * which tiles it would hit.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Card", menuName = "Card")]
public partial class Card : ScriptableObject
{
    /// <summary>
    /// Hides the inherited object name; CardDisplay shows this field as the card title.
    /// </summary>
    public new string name;
    [TextArea(2,3)]
    public string description;
    /// <summary>
    /// DoEffect in CardDisplay invokes a method with this name on itself, so the value must match
    /// one of CardDisplay's public effect methods.
    /// </summary>
    public string ability;
    public Sprite artwork;
    public int cost;
    public float attackDamage;
    public float defense;
    public int effectTurns;
    public AreaType rangeType;
    public int rangeAreaLength;
    public AreaType attackType;
    public int attackAreaLength;
    public bool avoidObstacles;

    public int id;
    public Color rangeAreaColor;
    public Color effectAreaColor;

    public void ShowRangeArea(Vector2Int tilePos)
    {
        GameManager.MapController.ShowRangeArea(tilePos, rangeType, rangeAreaLength, rangeAreaColor, avoidObstacles);
    }

    public void ShowAbilityArea(Vector2Int tilePos)
    {
        GameManager.MapController.ShowAbilityArea(tilePos, attackType, attackAreaLength, effectAreaColor);
    }
}
