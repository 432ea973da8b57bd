/*
 * Offers three generated cards for the given class, lets the player toggle which to keep, and adds
 * the picked ones to the local deck when the button is pressed. Each CardDisplay reports its
 * toggle through UpdateText, which keeps the count shown on the button label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class CardPicker : MonoBehaviour
{
    public GameObject cardPrefab;

    public Button pickCardsButton;

    List<CardDisplay> pickCards = new List<CardDisplay>(3);
    int selectedCards;

    void Awake()
    {
        pickCardsButton.onClick.AddListener(PickCards);
    }

    void Start()
    {
        
    }

    private void Update()
    {
        
    }


    public void ShowCards(PlayerController.Class? pClass)
    {
        // Only the list is cleared here; the card objects from the previous offer are destroyed in
        // PickCards.
        pickCards.Clear();
        for (int i = 0; i < 3; i++)
        {
            GameObject card = Instantiate(cardPrefab, transform.Find("Content"));
            CardDisplay display = card.GetComponent<CardDisplay>();
            display.GetComponent<RectTransform>().localScale = new Vector3(1.5f, 1.5f, 1f);
            display.SetupCard(GameManager.Instance.GenerateCard(pClass));
            display.toPick = true;
            pickCards.Add(display);
        }

        // The count restarts at zero because the new cards start unpicked.
        selectedCards = 0;
        pickCardsButton.transform.GetComponentInChildren<Text>().text = "ADD CARDS (" + selectedCards + ")";
    }

    public void PickCards()
    {
        // Every offered card is destroyed, picked or not, before the picker closes. Only picked
        // cards reach the library.
        foreach(CardDisplay card in pickCards)
        {
            if (card.picked)
                GameManager.Instance.localPlayer.deck.AddCard(card.card);

            Destroy(card.gameObject);
        }

        GameManager.UIController.ToggleCardPicker(null);
    }

    public void UpdateText(bool picked)
    {
        if (picked) selectedCards++;
        else selectedCards--;

        pickCardsButton.transform.GetComponentInChildren<Text>().text = "ADD CARDS (" + selectedCards + ")";
    }
}
