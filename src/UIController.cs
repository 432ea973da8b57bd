/*
 * Drives the local player's match interface: the spawn-zone picker, HUD stats and action buttons,
 * deck options and deck viewer, card picker, pause menu and end-of-match screens. Awake defers the
 * wiring until the game is ready, and UISetup then finds child objects by path and binds button
 * clicks. SetIdleMode, SetMoveMode and SetAttackMode keep button states, the hand's height and the
 * PlayerController's state in step, and Update maps right click, Space and Q onto them. The public
 * Update*, Turn* and end-screen methods write values straight into the matching texts, bars and
 * canvases.
 */
using Prototype.NetworkLobby;
using System;
using System.Collections.Generic;
using Unite;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Match HUD and menus for the local player. Most wiring happens in UISetup, which runs only once
/// GameManager reports ready and the local player exists, so fields set there are null until then.
/// </summary>
public class UIController : NetworkBehaviour {

    /// <summary>
    /// Only PAUSE changes behaviour here, by making Update ignore shortcuts; ATTACK also changes
    /// which HUD children ToggleHUDVisibility toggles.
    /// </summary>
    public enum UIState
    {
        IDLE,
        PAUSE,
        ATTACK,
        MOVE
    }
    public UIState state;

    /////////////////////////////////////// CANVAS PROPERTIES
    [NonSerialized]
    public Canvas generalCanvas;
    [Header("Game Canvases")]
    public GameObject spawnMapCanvas;
    public GameObject endMatchCanvas;
    public GameObject pauseCanvas;
    public GameObject optionsCanvas;
    public GameObject showDeckCanvas;
    public GameObject deckViewport;
    public GameObject cardPickerCanvas;
    public GameObject turnsCanvas;
    [Header("Player Canvases")]
    public GameObject statsCanvas;
    public GameObject handCanvas;
    public GameObject actionCanvas;
    public GameObject deckCanvas;
    public GameObject playerHUDCanvas;
    public GameObject matchTimeCanvas;

    /////////////////////////////////////// SPAWN CANVAS VARIABLES
    private Button readyButton;
    private InputField inputX;
    private InputField inputY;
    /// <summary>
    /// UISetup fills this from the buttons under the spawn canvas's BG in hierarchy order, and each
    /// button's index doubles as its SpawnZone value; a fifth button would throw
    /// IndexOutOfRangeException.
    /// </summary>
    private Button[] zonesButton = new Button[4];
    public MapController.SpawnZone spawnZone = MapController.SpawnZone.ICE;
    /////////////////////////////////////// ENDMATCH CANVAS VARIABLES
    private GameObject victoryTitle;
    private Text killerTitle;
    private Text rankTitle;
    private Text killsCountTitle;
    private Text waitMatchEndText;
    private Button returnLobbyButton;
    private Button exitButton;
    /// <summary>
    /// Set by SetKiller and read only when SetDefeatScreen builds its text, so if SetKiller has not
    /// run the line reads just "Killed By ".
    /// </summary>
    private string killerName = string.Empty;
    private int rank;

    /////////////////////////////////////// PLAYER HUD VARIABLES
    [Header("Player HUD")]
    public Text hpNum;
    public Slider hpBar;
    public Text shieldNum;
    public Slider shieldBar;
    public Text apNum;
    public Text killsCount;
    public Button hideStatsButton;
    public Button actionMenuButton;
    public Button moveButton;
    public Button attackButton;
    public Button hideButton;
    public Button deckOptionsButton;
    public Button shuffleButton;
    public Button discardButton;
    public Button showDeckButton;
    public Button endTurnButton;
    public Text turnTime;
    [NonSerialized]
    public bool HUDvisible = true;

    /////////////////////////////////////// PREFABS VARIABLES
    [Header("Prefabs")]
    public GameObject menuCardPrefab;
    [NonSerialized]
    public bool discarding = false;

    /////////////////////////////////////// OPTIONS MENU
    [Header("Pause Menu")]
    public Button resumeButton;
    public Button optionsButton;
    public Button goToButton;

    [NonSerialized]
    public bool statsHidden = false;
    /// <summary>
    /// Slide distance in reference-resolution pixels, which TogglePlayerStats scales to the screen;
    /// UISetup resets it to 100, overriding any Inspector value.
    /// </summary>
    public float statsHiddenDistance = 100;

    private List<Card> menuCards;

    public CardPicker cardPicker;

    public UITurnController uiTurns;

    public MatchTimer matchTimer;

    public NoMana manaNotification;

    private Dictionary<string, AudioClip> soundFX;
    private AudioSource audioSource;

    void Awake()
    {
        // The wiring needs the local player, so it waits until GameManager is ready and a local
        // player exists.
        DynamicListener.Await(() => GameManager.isReady && GameManager.Instance.localPlayer != null, UISetup);
        // Setup Player Stats Bars
        hpBar.maxValue = MaxStats.maxHP;
        shieldBar.maxValue = MaxStats.maxShield;
    }

    void UISetup()
    {
        menuCards = new List<Card>();

        generalCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();

        audioSource = GetComponent<AudioSource>();
        soundFX = new Dictionary<string, AudioClip>();
        AudioClip[] sounds = Resources.LoadAll<AudioClip>("UI/SoundEffects");
        // Each clip is keyed by its asset name, which PlayFX looks up; two clips with the same
        // name would make Add throw.
        foreach(AudioClip sound in sounds)
            soundFX.Add(sound.name, sound);
        // This only nulls the slots of the local array; the clips stay referenced by soundFX.
        Array.Clear(sounds, 0, sounds.Length);

        /////////////////////////////////////// SPAWN MAP UI

        spawnMapCanvas.SetActive(true);

        readyButton = spawnMapCanvas.transform.Find("ReadyButton").GetComponent<Button>();
        readyButton.onClick.AddListener(SpawnReadyUI);

        Transform zonesBG = spawnMapCanvas.transform.Find("BG");
        int k = 0;
        foreach(Button zoneButton in zonesBG.GetComponentsInChildren<Button>())
        {
            // capturedK copies the counter, so each listener keeps its own index rather than
            // sharing k's final value.
            int capturedK = k;
            zonesButton[k] = zoneButton;
            zoneButton.onClick.AddListener(() => SelectSpawnZone(capturedK, zoneButton));
            k++;
        }

        // Selects index 0 at start, which overwrites the field's default with SpawnZone value 0
        // and disables the first button.
        SelectSpawnZone(0, zonesButton[0]);

        /////////////////////////////////////// ENDMATCH UI
        
        victoryTitle = endMatchCanvas.transform.Find("Victory").gameObject;

        killerTitle = endMatchCanvas.transform.Find("Killer/KillerPlayerName").GetComponent<Text>();
        rankTitle = endMatchCanvas.transform.Find("PlayerPosition/Position").GetComponent<Text>();
        killsCountTitle = endMatchCanvas.transform.Find("Kills/KillsNum").GetComponent<Text>();
        waitMatchEndText = endMatchCanvas.transform.Find("WaitText").GetComponent<Text>();

        exitButton = endMatchCanvas.transform.Find("ExitButton").GetComponent<Button>();
        exitButton.onClick.AddListener(delegate { Application.Quit(); });

        returnLobbyButton = endMatchCanvas.transform.Find("ReturnLobbyButton").GetComponent<Button>();
        returnLobbyButton.onClick.AddListener(delegate
        {
            // The host shuts down both server and client with StopHost, while a client only stops
            // its own connection; in either case the main menu scene loads afterwards.
            if(isServer)
                LobbyManager.s_Singleton.StopHost();
            else
                LobbyManager.s_Singleton.StopClient();

            SceneManager.LoadScene("MainMenuScene");
        });

        /////////////////////////////////////// PLAYER HUD UI

        // Player stats show
        HUDvisible = true;
        actionCanvas.SetActive(true);
        actionMenuButton.onClick.AddListener(ToggleActionMenu);
        moveButton.onClick.AddListener(SetMoveMode);
        attackButton.onClick.AddListener(SetAttackMode);
        hideButton.onClick.AddListener(ToggleHUDVisibility);

        // Deck
        deckCanvas.SetActive(false);
        deckOptionsButton.onClick.AddListener(ToggleDeckOptions);
        shuffleButton.onClick.AddListener(GameManager.Instance.localPlayer.ShuffleLibrary);
        discardButton.onClick.AddListener(EnableDiscardMode);
        showDeckButton.onClick.AddListener(ToggleDeckMenu);

        // Match info
        killsCount = playerHUDCanvas.transform.Find("MatchInfo/MatchInfoContent/Kills/Text").GetComponent<Text>();

        manaNotification = playerHUDCanvas.transform.Find("No Mana Text").GetComponent<NoMana>();

        // Player status
        statsHiddenDistance = 100;
        hideStatsButton.onClick.AddListener(TogglePlayerStats);

        // Turns
        endTurnButton.interactable = false;
        endTurnButton.onClick.AddListener(delegate
        {
            // Clicks outside the local player's turn are ignored.
            if (GameManager.Instance.localPlayer.inTurn)
            {
                // EndTurn is deferred until the player is in IDLE, PREPARE_ATTACK or PREPARE_MOVE,
                // so a click during any other state takes effect once the player returns to one of
                // these.
                DynamicListener.Await(
                    delegate
                    {
                        return (GameManager.Instance.localPlayer.state == PlayerController.State.IDLE 
                            || GameManager.Instance.localPlayer.state == PlayerController.State.PREPARE_ATTACK
                            || GameManager.Instance.localPlayer.state == PlayerController.State.PREPARE_MOVE);
                    },
                    delegate
                    {
                        GameManager.Instance.localPlayer.EndTurn();
                    });
            }
        });

        cardPicker = cardPickerCanvas.GetComponent<CardPicker>();

        resumeButton.onClick.AddListener(TogglePause);
        optionsButton.onClick.AddListener(ToggleOptions);

        uiTurns = turnsCanvas.GetComponent<UITurnController>();
        matchTimer = matchTimeCanvas.GetComponent<MatchTimer>();

        // Leaves the HUD in idle mode, which also calls SetIdle on the local player.
        SetIdleMode();
    }

    void Start () {
        
	}
	
	void Update () {

        // While paused, viewing the deck, after the match or before the local player exists,
        // keyboard and mouse shortcuts are ignored.
        if (state == UIState.PAUSE || showDeckCanvas.activeSelf || GameManager.Instance.gameState == GameManager.GameState.MATCH_FINISHED || GameManager.Instance.localPlayer == null)
            return;

        // Shortcuts apply only in the three states from which the mode methods can switch.
        if (GameManager.Instance.localPlayer.state == PlayerController.State.IDLE || GameManager.Instance.localPlayer.state == PlayerController.State.PREPARE_MOVE || GameManager.Instance.localPlayer.state == PlayerController.State.PREPARE_ATTACK)
        {
            // No action state
            if (Input.GetMouseButtonDown(1))
                SetIdleMode();
            if (Input.GetKeyDown(KeyCode.Space))
                SetMoveMode();
            if (Input.GetKeyDown(KeyCode.Q))
                SetAttackMode();
        }
    }

    public void UpdateKillsCount(int kills)
    {
        killsCount.text = kills.ToString();
    }

    public void PlayFX(string clip)
    {
        // Unknown clip names are skipped silently; a new clip replaces whatever the single
        // AudioSource was playing.
        if (!soundFX.ContainsKey(clip)) return;
        audioSource.clip = soundFX[clip];
        audioSource.Play();
    }

    /////////////////////////////////////// PLAYER HUD METHODS
    public void SetIdleMode()
    {
        moveButton.interactable = true;
        attackButton.interactable = true;
        discardButton.interactable = true;
        // Hides the deck options group, the button's parent; only SetAttackMode shows it.
        deckOptionsButton.transform.parent.gameObject.SetActive(false);

        // Puts the hand at 140 reference pixels scaled to the screen: with a reference height of
        // 1080 and a 720-pixel screen, 140 × 720 / 1080 gives y = 93.3.
        handCanvas.transform.position = new Vector3(handCanvas.transform.position.x, 140 * (Screen.height / generalCanvas.GetComponent<CanvasScaler>().referenceResolution.y), handCanvas.transform.position.z);

        // Closes the deck submenu if it was left open.
        if (deckCanvas.activeSelf)
            ToggleDeckOptions();

        if (discarding)
            DisableDiscardMode();

        GameManager.Instance.localPlayer.SetIdle();
        SetState(UIState.IDLE);
    }

    public void SetMoveMode()
    {
        // Accepts only IDLE or PREPARE_ATTACK, so pressing again while already in PREPARE_MOVE
        // does nothing.
        if (GameManager.Instance.localPlayer.state != PlayerController.State.IDLE && GameManager.Instance.localPlayer.state != PlayerController.State.PREPARE_ATTACK)
            return;

        moveButton.interactable = false;
        attackButton.interactable = true;
        deckOptionsButton.transform.parent.gameObject.SetActive(false);

        if (deckCanvas.activeSelf)
            ToggleDeckOptions();

        handCanvas.transform.position = new Vector3(handCanvas.transform.position.x, 140 * (Screen.height / generalCanvas.GetComponent<CanvasScaler>().referenceResolution.y), handCanvas.transform.position.z);

        if (discarding)
            DisableDiscardMode();

        // Unlike SetAttackMode, which returns the player to idle, this asks the player to prepare
        // a move.
        GameManager.Instance.localPlayer.PrepareMovement();
        SetState(UIState.MOVE);
    }

    public void SetAttackMode()
    {
        // Accepts IDLE or PREPARE_MOVE; the later SetIdle call leaves the player in IDLE while
        // only the UI state records ATTACK.
        if (GameManager.Instance.localPlayer.state != PlayerController.State.IDLE && GameManager.Instance.localPlayer.state != PlayerController.State.PREPARE_MOVE)
            return;

        attackButton.interactable = false;
        moveButton.interactable = true;
        deckOptionsButton.transform.parent.gameObject.SetActive(HUDvisible);

        // Attack mode raises the hand to 300 reference pixels, e.g. 200 on a 720-pixel screen with
        // a 1080 reference height.
        handCanvas.transform.position = new Vector3(handCanvas.transform.position.x, 300 * (Screen.height / generalCanvas.GetComponent<CanvasScaler>().referenceResolution.y), handCanvas.transform.position.z);

        if (discarding)
            DisableDiscardMode();

        GameManager.Instance.localPlayer.SetIdle();
        SetState(UIState.ATTACK);
    }

    public void EnableDiscardMode()
    {
        // Discarding can start only while the player is IDLE or PREPARE_MOVE.
        if (GameManager.Instance.localPlayer.state != PlayerController.State.IDLE && GameManager.Instance.localPlayer.state != PlayerController.State.PREPARE_MOVE)
            return;

        discarding = true;
        discardButton.interactable = false;
        GameManager.Instance.localPlayer.deck.SetDiscardMode(true);
    }

    public void DisableDiscardMode()
    {
        // In any other player state this does nothing, so discarding stays true and the deck stays
        // in discard mode.
        if (GameManager.Instance.localPlayer.state != PlayerController.State.IDLE && GameManager.Instance.localPlayer.state != PlayerController.State.PREPARE_MOVE)
            return;

        discarding = false;
        discardButton.interactable = true;
        GameManager.Instance.localPlayer.deck.SetDiscardMode(false);
    }

    public void TurnStarted()
    {
        // The InTurn indicator is found by path on each call; green marks the local player's turn
        // and enables the End Turn button.
        playerHUDCanvas.transform.Find("TurnTimer/PlayerTurn/InTurn").GetComponent<Image>().color = Color.green;
        endTurnButton.interactable = true;
    }

    public void TurnEnded()
    {
        playerHUDCanvas.transform.Find("TurnTimer/PlayerTurn/InTurn").GetComponent<Image>().color = Color.red;
        endTurnButton.interactable = false;
        // Also plays the EndTurn sound and passes false to the turn list's NotifyTurn.
        GameManager.UIController.PlayFX("EndTurn");
        GameManager.UIController.uiTurns.NotifyTurn(false);
    }

    public void SetState(UIState newState)
    {
        state = newState;
        // Each case is empty, so the only effect is storing the new state, which Update and
        // ToggleHUDVisibility read.
        switch(state)
        {
            case UIState.IDLE:
                break;
            case UIState.PAUSE:
                break;
            case UIState.ATTACK:
                break;
            case UIState.MOVE:
                break;
        }
    }

    public UIState GetState()
    {
        return state;
    }

    public void SelectSpawnZone(int zone, Button selectedButton)
    {
        // Casts the button index straight to the enum, so the button order under BG must match the
        // order of SpawnZone's values.
        spawnZone = (MapController.SpawnZone)zone;

        // Re-enables every zone button, then disables only the chosen one to mark the selection.
        for (int k = 0; k < zonesButton.Length; k++)
            zonesButton[k].interactable = true;

        selectedButton.interactable = false;
    }

    public void SetVictoryScreen()
    {
        endMatchCanvas.SetActive(true);
        victoryTitle.SetActive(true);
        // The kill count is copied from the HUD text rather than from a number.
        killsCountTitle.text = killsCount.text;
        killsCountTitle.transform.parent.gameObject.SetActive(true);
    }

    public void SetKiller(string name)
    {
        killerName = name;
    }

    public void ToggleExit(bool canExit)
    {
        // While exiting is blocked, the waiting text is shown in place of usable buttons.
        waitMatchEndText.gameObject.SetActive(!canExit);
        exitButton.interactable = canExit;
        returnLobbyButton.interactable = canExit;
    }

    public void SetDefeatScreen()
    {
        endMatchCanvas.SetActive(true);

        killerTitle.text = "Killed By " + killerName;
        killerTitle.transform.parent.gameObject.SetActive(true);

        // Rank is one more than the count of GameManager's players list, e.g. a count of 3 gives
        // "#4".
        int rank = GameManager.Instance.players.Count + 1;

        rankTitle.text = "#" + rank;
        rankTitle.transform.parent.gameObject.SetActive(true);

        killsCountTitle.text = killsCount.text;
        killsCountTitle.transform.parent.gameObject.SetActive(true);

        // On the host, both exit buttons stay disabled and the wait text shows until
        // ToggleExit(true) is called.
        if(isServer)
            ToggleExit(false);
    }

    public void UpdateHealth(float hp)
    {
        hpBar.value = hp;
        hpNum.text = hp.ToString();
    }

    public void UpdateShield(float shield)
    {
        shieldBar.value = shield;
        shieldNum.text = shield.ToString();
    }

    public void UpdateActionPoints(int ap)
    {
        // Shows points as current over maximum, e.g. "3/5" when ap is 3 and MaxStats.maxAP is 5.
        apNum.text = ap + "/" + MaxStats.maxAP;
    }

    public void UpdateTurnCountdown(int time)
    {
        turnTime.text = time.ToString();
    }

    public void ToggleCardPicker(PlayerController.Class? pClass = null)
    {
        // Opening the picker puts the player in PICKING_CARDS and passes the optional class on to
        // the picker; closing it returns the whole HUD to idle through SetIdleMode.
        bool enabled = !cardPickerCanvas.activeSelf;

        cardPickerCanvas.SetActive(enabled);

        if (enabled)
        {
            GameManager.Instance.localPlayer.SetState(PlayerController.State.PICKING_CARDS);
            cardPicker.ShowCards(pClass);
        }
        else
        {
            SetIdleMode();
        }
    }

    /////////////////////////////////////// DECK VIEWER METHODS
    private static Int32 SortById(Card c1, Card c2)
    {
        // Orders deck cards by ascending id for the deck viewer.
        return c1.id.CompareTo(c2.id);
    }

    /////////////////////////////////////// SPAWNMAP UI METHODS
    void SpawnReadyUI()
    {
        // Ready clicks before map setup is done wait until GameManager.mapSetupDone is true; only
        // then is the button disabled and SpawnReady called.
        DynamicListener.Await(() => GameManager.mapSetupDone, delegate
        {
            readyButton.interactable = false;

            GameManager.Instance.SpawnReady();
        });
    }

    /////////////////////////////////////// VIEW DECK METHODS
    void ToggleDeckMenu()
    {
        showDeckCanvas.SetActive(!showDeckCanvas.activeSelf);

        if (showDeckCanvas.activeSelf)
        {
            // The list is cleared, refilled from the deck through the ref argument, then sorted by
            // id.
            menuCards.Clear();
            GameManager.Instance.localPlayer.deck.GetDeck(ref menuCards);
            menuCards.Sort(SortById);

            for (int k = 0; k < menuCards.Count; k++)
            {
                // One card object is created under the viewport for each deck entry; closing the
                // viewer destroys them.
                GameObject menuCard = Instantiate(menuCardPrefab, deckViewport.transform);
                CardDisplay cardDisplay = menuCard.GetComponent<CardDisplay>();
                cardDisplay.SetupCard(menuCards[k]);
            }

            // Header shows the count over the deck's maxCards, e.g. "12/20".
            showDeckCanvas.transform.Find("NumberOfCards").GetComponent<Text>().text = menuCards.Count + "/" + GameManager.Instance.localPlayer.deck.maxCards;
        }
        else
        {
            // Destroys every card under the viewport, from the last child down to index 0.
            for (int k = deckViewport.transform.childCount - 1; k >= 0; k--)
                Destroy(deckViewport.transform.GetChild(k).gameObject);

            menuCards.Clear();
        }
        
    }

    /////////////////////////////////////// HIDE HUD METHODS
    void ToggleHUDVisibility()
    {
        HUDvisible = !HUDvisible;

        // Child 0 is never toggled; in attack mode the loop stops three children before the end,
        // otherwise four, so with 10 children attack mode toggles children 1 to 6 and the other
        // modes toggle 1 to 5.
        if (state == UIState.ATTACK)
        {
            for (int k = 1; k < playerHUDCanvas.transform.childCount - 3; k++)
                playerHUDCanvas.transform.GetChild(k).gameObject.SetActive(HUDvisible);
        }
        else
        {
            for (int k = 1; k < playerHUDCanvas.transform.childCount - 4; k++)
                playerHUDCanvas.transform.GetChild(k).gameObject.SetActive(HUDvisible);
        }
        

        // The label names what the next click will do.
        if (HUDvisible)
            hideButton.GetComponentInChildren<Text>().text = "Hide Hud";
        else
            hideButton.GetComponentInChildren<Text>().text = "Show Hud";
    }

    /////////////////////////////////////// SHOW DECK OPTIONS METHODS
    void ToggleDeckOptions()
    {
        deckCanvas.SetActive(!deckCanvas.activeSelf);
    }

    /////////////////////////////////////// TOGGLE ACTIONS METHODS
    void ToggleActionMenu()
    {
        actionCanvas.SetActive(!actionCanvas.activeSelf);
    }

    /////////////////////////////////////// OPTIONS METHODS
    public void ToggleOptions()
    {
        optionsCanvas.SetActive(!optionsCanvas.activeSelf);
    }

    /////////////////////////////////////// PLAYER STATS METHODS
    void TogglePlayerStats()
    {
        // Converts statsHiddenDistance to screen pixels, e.g. 100 becomes 66.7 on a 720-pixel
        // screen with a 1080 reference height; hiding moves the canvas down by that amount and
        // showing moves it back up.
        float stat_distance = statsHiddenDistance * Screen.height / GameManager.UIController.generalCanvas.GetComponent<CanvasScaler>().referenceResolution.y;
        
        if (!statsHidden)
            stat_distance *= -1;

        statsCanvas.transform.position = new Vector3(statsCanvas.transform.position.x, statsCanvas.transform.position.y + stat_distance, statsCanvas.transform.position.z);
        // The flag flips only after the move, so the next call goes the opposite way.
        statsHidden = !statsHidden;
    }
    
    /////////////////////////////////////// PAUSE MENU METHODS
    void TogglePause()
    {
        // Pausing sets PAUSE so that Update ignores shortcuts; unpausing sets the state to IDLE
        // whatever mode was active before, without calling SetIdleMode.
        pauseCanvas.SetActive(!pauseCanvas.activeSelf);
        if (pauseCanvas.activeSelf)
            SetState(UIState.PAUSE);
        else
            SetState(UIState.IDLE);
    }
}
