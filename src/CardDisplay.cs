/*
 * Shows one Card as a UI element in the hand or in the card picker, and runs the card's effect.
 * The pointer handlers do two jobs: a click either selects a hand card for attacking or toggles a
 * picker card, and hovering enlarges a hand card. The inMenu, toDiscard and toPick flags switch
 * those handlers off or redirect them. DoEffect waits until AbilityController.reachedDest is set,
 * then calls the method named by ability and sets effectDone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CardDisplay : MonoBehaviour,
    IPointerDownHandler, 
    IPointerEnterHandler, 
    IPointerExitHandler
{
    public Card card;
    /// <summary>
    /// Copied from card.ability in SetupCard, and DoEffect invokes the method of this name on this
    /// component.
    /// </summary>
    public new string ability;

    public float tempposY = 100f;
    public float scaleFactor = 1f;
    /// <summary>
    /// Records where the parent slot sat among its siblings before hovering brought it to the
    /// front, so exiting can put it back. It is -1 until the first hover.
    /// </summary>
    int siblingIndex = -1;

    public Text name_text;
    public Text description_text;
    public Image artwork_image;
    public Text cost_text;
    public Text attack_text;
    public Text defense_text;
    public Image glow;

    public bool selected;
    public bool inMenu;
    public bool toDiscard;
    public bool toPick;
    public bool picked;
    
    RectTransform rect;

    public bool effectDone;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        scaleFactor = 1.5f;
        tempposY = 225f;

        // SetupCard returns at once for a null card, so a prefab with no card assigned is left
        // blank until Deck or CardPicker calls SetupCard.
        SetupCard(card);
    }

    void Start()
    {
         
    }

    private void Update()
    {
        
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isAvailable() || inMenu || toDiscard || GameManager.Instance.localPlayer.state == PlayerController.State.ATTACKING)
        {
            return;
        }

        // In the picker, a click flips picked and the glow, and the picker moves its selected
        // count up or down by one to match.
        if (toPick)
        {
            picked = !picked;
            glow.gameObject.SetActive(picked);
            GameManager.UIController.cardPicker.UpdateText(picked);
        }
        else
        {
                // Deselecting first turns off the previous card's glow before this card takes the
                // selection.
                GameManager.Instance.localPlayer.deck.DeselectCard();
                GameManager.Instance.localPlayer.deck.SelectCard(this);
                GameManager.Instance.localPlayer.PrepareAttack();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (inMenu || toDiscard || toPick || GameManager.Instance.localPlayer.state == PlayerController.State.ATTACKING)
        {
            return;
        }

        rect.localScale = new Vector3(scaleFactor,scaleFactor,scaleFactor);
        rect.rotation = Quaternion.identity;

		// Scales the design-space height to screen pixels by the canvas scaler's reference height.
		// For example, with a 1080 reference on a 2160-pixel screen, 225 becomes 450.
		float posY = tempposY * (Screen.height / GameManager.UIController.generalCanvas.GetComponent<CanvasScaler>().referenceResolution.y);
        rect.position = new Vector3(rect.position.x,posY,rect.position.z);

        // Brings the parent slot to the end of its siblings so the enlarged card draws over the
        // other hand cards.
        siblingIndex = transform.parent.GetSiblingIndex();
        transform.parent.SetAsLastSibling();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (inMenu || toDiscard || toPick || GameManager.Instance.localPlayer.state == PlayerController.State.ATTACKING)
        {
            return;
        }

        rect.localScale = new Vector3(1f,1f,1f);
        // Returns the card to the slot's rotation, centre and size, undoing the hover changes.
        rect.rotation = rect.parent.rotation;
        rect.localPosition = Vector3.zero;
        transform.parent.SetSiblingIndex(siblingIndex);
    }

    public void DoEffect()
    {
        if (inMenu)
        {
            return;
        }

        // Runs the ability only once the movement flag is set, then clears the flag so the next
        // card waits again.
        Unite.DynamicListener.Await(
            () => { return AbilityController.reachedDest; },
            () =>
            {
                Invoke(ability, 0f);
                AbilityController.reachedDest = false;
                effectDone = true;
            }
        );
    }

    public void SetupCard(Card newCard)
    {
        if (newCard == null) return;
        card = newCard;

        ability = card.ability;

        name_text.text = card.name;
        description_text.text = card.description;
        cost_text.text = card.cost.ToString();

        // A zero value is shown as a backslash rather than 0.
        if (card.attackDamage == 0)
        {
            attack_text.text = @"\";
        }
        else
        {
            attack_text.text = card.attackDamage.ToString();
        }

        if (card.defense == 0)
        {
            defense_text.text = @"\";
        }
        else
        {
            defense_text.text = card.defense.ToString();
        }

        artwork_image.sprite = card.artwork;
    }

    /// <summary>
    /// Picker cards respond only while the local player is in the picking state, and hand cards
    /// only while the UI is in the attack state.
    /// </summary>
    bool isAvailable()
    {
        bool result = false;

        if (toPick)
        {
            if (GameManager.Instance.localPlayer.state != PlayerController.State.PICKING_CARDS)
                result = false;
            else
                result = true;
        }
        else
        {
            if (GameManager.UIController.state != UIController.UIState.ATTACK)
                result = false;
            else
                result = true;
        }       

        return result;
    }

    public void ApplyDamage()
    {
        GameManager.MapController.ApplyDamage(card.attackDamage, GameManager.Instance.localPlayer);
    }

    public void RecoverHP()
    {
        GameManager.MapController.RecoverHP(card.defense, GameManager.Instance.localPlayer);
    }

    public void GainShield()
    {
        GameManager.MapController.GainShield(card.defense, GameManager.Instance.localPlayer);
    }

    public void Teleport()
    {
        // Only a single-tile effect area is accepted, and its first visited tile is used as the
        // destination.
        if (card.attackType != AreaType.SINGLE) return;
        Vector2 tilePos = new Vector2(GameManager.MapController.abilityAreaVisited[0].x, GameManager.MapController.abilityAreaVisited[0].y);
        GameManager.MapController.Teleport(GameManager.Instance.localPlayer, tilePos);
    }

    public void Thornmail()
    {
        GameManager.MapController.Thornmail(card.effectTurns, GameManager.Instance.localPlayer);
    }
}
