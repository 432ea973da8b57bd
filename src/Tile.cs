/*
 * A board tile that caches its renderer's material and colors, records the player, obstacle or
 * chest tied to it, and keeps distance and parent fields for tile searches. Awake caches the
 * colors. currColor records which highlight the tile was given, and the reset methods check it
 * together with isSelectable to decide whether the material keeps that highlight or goes back to
 * the initial color. ResetTile clears all of this and puts the object back on GameManager's
 * default layer.
 */
using UnityEngine;

public partial class Tile : MonoBehaviour
{
    public bool mouseOver;
    public bool isSelectable;

    public PlayerController playerAbove;
    public GameObject obstacleAbove;

    [HideInInspector]
    public int distance;

    [HideInInspector]
    public Tile parent;

    [HideInInspector]
    public Material material;

    public Vector2Int position = Vector2Int.zero;

    [HideInInspector]
    public Color initialColor, currColor, rangeAreaColor, abilityAreaColor, movementColor;

    public bool deathZone;
    public Chest nearChest;

    private void Awake()
    {
        // Renderer.material hands back this tile's own material instance, so color changes affect
        // only this tile.
        material = GetComponent<Renderer>().material;
        distance = 0;
        playerAbove = null;
        parent = null;
        obstacleAbove = null;

        initialColor = this.material.color;

        currColor = this.material.color;

        rangeAreaColor = Color.white;
        abilityAreaColor = Color.white;
        movementColor = Color.green;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void CleanAbilityTile()
    {
        distance = 0;
        parent = null;

        ResetRangeTileColor();
    }

    public void ResetRangeTileColor()
    {
        // The range color stays only on a tile that is still selectable and was marked with
        // rangeAreaColor. A tile marked green for movement falls back to initialColor here.
        if (isSelectable && currColor == rangeAreaColor)
        {
            material.color = rangeAreaColor;
        }
        else
        {
            material.color = initialColor;
        }
    }

    public void ResetMovementTileColor()
    {
        if (isSelectable && currColor == movementColor)
        {
            material.color = movementColor;
        }
        else
        {
            material.color = initialColor;
        }
    }

    public void ResetTile()
    {
        distance = 0;
        isSelectable = false;
        // With currColor back at initialColor, later ResetRangeTileColor or ResetMovementTileColor
        // calls restore initialColor.
        currColor = initialColor;
        material.color = initialColor;
        parent = null;

        gameObject.layer = (int)GameManager.Instance.defaultLayer;
    }

    /// This enum represents the four bound locations of a boundary within a tile's coordinate system
    public enum Bounds
    {
        UPPER_LEFT,
        UPPER_RIGHT,
        LOWER_LEFT,
        LOWER_RIGHT
    }
}
