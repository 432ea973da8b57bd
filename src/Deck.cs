/*
 * Manages the local player's cards in three places: a library to draw from, a graveyard of played
 * cards, and three hand slots shown as CardDisplay objects. GenerateDeck must run first, because
 * it creates the lists and the hand array, fills the library according to the game mode and then
 * draws. A played card goes to the graveyard, and when a draw finds the library empty, the
 * graveyard becomes the library. Discarding from the hand costs one AP and swaps the card for the
 * card at the front of the library.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class Deck : MonoBehaviour
{
    public int maxCards;
    public GameObject cardPrefab;
    public GameObject[] cardSlot;

    public CardDisplay selectedCard;
    public CardDisplay[] handCard;

    List<Card> library;
    List<Card> graveyard;

    void Start()
    {

    }

    private void Update()
    {   
    }

    public void GenerateDeck(PlayerController.Class playerClass)
    {
        library = new List<Card>();
        graveyard = new List<Card>();
        // The hand size is fixed at three here and in every loop below.
        handCard = new CardDisplay[3];

        maxCards = 50;

        switch (GameManager.Instance.gameMode) {
            case GameManager.GameMode.NORMAL:
                GenNormalDeck();
                break;
            // Survival mode adds no cards, so the library starts empty and the first draw fills no
            // slots.
            case GameManager.GameMode.SURVIVAL:

                break;
            case GameManager.GameMode.TEST:
                GenTestDeck();
                break;
            default:
                break;
        }

        DrawCards();
    }

    public void DrawCards()
    {
        // add graveyard to library
        if (library.Count == 0)
        {
            // The graveyard comes back unshuffled, in the order the cards were played.
            library.AddRange(graveyard);
            graveyard.Clear();
        }

        // generate hand cards
        for (int i = 0; i < 3; i++)
        {
            // Stops early when the library runs out, and the remaining empty slots stay empty
            // until a later draw.
            if (library.Count == 0) break;
            // generate card
            if (cardSlot[i].transform.childCount == 0)
            {
                GameObject temp = Instantiate(cardPrefab, cardSlot[i].transform);
                // Cards are always drawn from the front of the library.
                Card newCard = library[0];
                library.RemoveAt(0);
                handCard[i] = temp.GetComponent<CardDisplay>();
                handCard[i].SetupCard(newCard); 

                // Copies i so each listener keeps its own slot. The for variable is shared across
                // iterations and would read 3 by the time a button is clicked.
                int index = i;
                handCard[i].transform.Find("Discard/discardButton").GetComponent<Button>().onClick.AddListener(
                    delegate
                    {
                        if(GameManager.Instance.localPlayer.EnoughAP(1))
                        {
                            GameManager.Instance.localPlayer.SpendAP(1);
                            ChangeCard(index);
                        }
                        else
                        {
                            GameManager.UIController.manaNotification.ActiveNotification();
                        }
                    }
                );
            }
        }
    }

    public void DeselectCard()
    {
        // Does nothing when no card is selected.
        if (selectedCard == null) return;

        selectedCard.glow.gameObject.SetActive(false);
        selectedCard = null;
    }

    public void SelectCard(CardDisplay card)
    {
        selectedCard = card;

        selectedCard.glow.gameObject.SetActive(true);
    }

    public void DiscardPlayedCard()
    {
        // Clears the matching hand slot so a later DrawCards can refill it.
        if (selectedCard == null) return;
        graveyard.Add(selectedCard.card);

        for (int i = 0; i < 3; i++)
        {
            if (handCard[i] == selectedCard)
                handCard[i] = null;
        }

        Destroy(selectedCard.gameObject);
        selectedCard = null;
    }

    public void ChangeCard(int i)
    {
        // The swapped-out card goes to the back of the library before the draw, so library[0]
        // exists even if the library was empty. In that case the same card is drawn straight back.
        library.Add(handCard[i].card);

        Destroy(handCard[i].gameObject);
        handCard[i] = null;

        // generate card
        GameObject temp = Instantiate(cardPrefab, cardSlot[i].transform);
        Card newCard = library[0];
        library.RemoveAt(0);
        handCard[i] = temp.GetComponent<CardDisplay>();
        handCard[i].SetupCard(newCard);

        handCard[i].transform.Find("Discard/discardButton").GetComponent<Button>().onClick.AddListener(
            delegate
            {
                if (GameManager.Instance.localPlayer.EnoughAP(1))
                {
                    GameManager.Instance.localPlayer.SpendAP(1);
                    ChangeCard(i);
                }
                else
                {
                    GameManager.UIController.manaNotification.ActiveNotification();
                }
            }
        );

        // Each swap ends discard mode and returns the player to the idle state.
        GameManager.UIController.DisableDiscardMode();
        GameManager.Instance.localPlayer.SetState(PlayerController.State.IDLE);

    }

    public void AddCard(Card newCard)
    {
        library.Add(newCard);
    }

    public void ShuffleDeck()
    {
        // Hand cards return to the library before the shuffle. DestroyImmediate removes them at
        // once, so DrawCards finds the slots empty within the same frame.
        selectedCard = null;

        // add handCard to library
        for (int i = 0; i < 3; i++)
        {
            if (handCard[i] == null) continue;
            library.Add(handCard[i].card);
            DestroyImmediate(handCard[i].gameObject);
        }

        // shuffle
        Shuffle(library);

        // draw
        DrawCards();
    }

    public void SetDiscardMode(bool discard)
    {
        for (int i = 0; i < 3; i++)
        {
            if (handCard[i] == null) continue;

            handCard[i].toDiscard = discard;

            // Shows the discard button only in discard mode, and the glow turns red for discarding
            // or green otherwise.
            handCard[i].transform.Find("Discard").gameObject.SetActive(discard);

            if (discard)
            {
                handCard[i].transform.Find("Glow").GetComponent<Image>().color = Color.red;

            }
            else
            {
                handCard[i].transform.Find("Glow").GetComponent<Image>().color = Color.green;
            }

        }
    }

    /// <summary>
    /// Appends every card the player owns, from the library, the graveyard and the hand, to the
    /// caller's list without clearing that list first.
    /// </summary>
    public void GetDeck(ref List<Card> cards)
    {
        cards.AddRange(library);
        cards.AddRange(graveyard);

        for (int i = 0; i < 3; i++)
        {
            if (handCard[i] != null)
                cards.Add(handCard[i].card);
        }
    }

    void GenNormalDeck()
    {
        Card fist = Resources.Load("Cards/Basic Fist") as Card;

        library.Add(fist);
    }

    void GenTestDeck()
    {
        Card cut = Resources.Load("Cards/Warrior/Demon Cut") as Card;
        Card thornmail = Resources.Load("Cards/Warrior/Thornmail") as Card;
        Card swarmOfBlades = Resources.Load("Cards/Warrior/Slash") as Card;

        Card teleport = Resources.Load("Cards/Rogue/Teleport") as Card;
        Card stab = Resources.Load("Cards/Rogue/Stab") as Card;
        Card throwKnife = Resources.Load("Cards/Rogue/Throw Knife") as Card;

        Card fireball = Resources.Load("Cards/Mage/Fireball") as Card;
        Card blizzard = Resources.Load("Cards/Mage/Blizzard") as Card;
        Card arcaneBomb = Resources.Load("Cards/Mage/Arcane Bomb") as Card;

        Card fist = Resources.Load("Cards/Basic Fist") as Card;
        Card heal = Resources.Load("Cards/Basic/Heal") as Card;
        Card shield = Resources.Load("Cards/Basic/Shield") as Card;

        library.Add(cut);
        library.Add(thornmail);
        library.Add(swarmOfBlades);

        library.Add(teleport);
        library.Add(stab);
        library.Add(throwKnife);

        library.Add(fireball);
        library.Add(blizzard);
        library.Add(arcaneBomb);

        library.Add(fist);
        library.Add(heal);
        library.Add(shield);
    }

    void Shuffle(List<Card> a)
    {
        // Fisher–Yates shuffle: each position, going from the end, swaps with a random index up to
        // and including itself. For example, i=2 picks 0, 1 or 2, because the int overload of
        // Random.Range excludes its upper bound.
        for (int i = a.Count - 1; i > 0; i--)
        {
            int rnd = Random.Range(0, i + 1);
            Card temp = a[i];
            a[i] = a[rnd];
            a[rnd] = temp;
        }
    }
}
