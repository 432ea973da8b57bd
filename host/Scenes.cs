/*
 * Builds each scene's object tree in code. Register maps MainMenuScene, LobbyScene and GameScene
 * to builder methods. These create GameObjects, add the game's components, fill their inspector
 * fields and wire button listeners. Small helpers make plain objects, UI objects with a
 * RectTransform, text labels, buttons with a child named Text, and deactivated objects. The game
 * scene follows the Map rows: each character decides a tile's tag and colour or a chest or cover
 * position, and the map size and spawn zones come from the map's dimensions. The selected mode is
 * copied into GameManager when GameScene is built.
 */
using System;
using System.Collections.Generic;
using Prototype.NetworkLobby;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The three scenes as a designer would lay them out in the editor: objects, components,
    /// inspector values and the button events a scene holds.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Set by the host's mode command and read only while GameScene is built, so a later change
        /// doesn't reach a match already built.
        /// </summary>
        public static GameManager.GameMode mode = GameManager.GameMode.NORMAL;

        /// <summary>Rows of the map: '.' walkable, '#' not walkable, 'C' chest, 'V' cover.</summary>
        public static readonly string[] Map =
        {
            "............",
            "............",
            "............",
            "...#....V...",
            "....C.......",
            ".....##.....",
            ".....##.....",
            ".......C....",
            "...V....#...",
            "............",
            "............",
            "............",
        };

        public static void Register()
        {
            Engine.scenes["MainMenuScene"] = MainMenu;
            Engine.scenes["LobbyScene"] = Lobby;
            Engine.scenes["GameScene"] = Game;
        }

        /// <summary>
        /// A null parent leaves the object at the root, where Find and Path start. With
        /// worldPositionStays false, the child keeps its local values under the parent.
        /// </summary>
        static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// The RectTransform is added before the requested components, so every UI object has one
        /// whatever else it gets.
        /// </summary>
        static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// The text defaults to empty, and Show lists no empty Text.
        /// </summary>
        static Text Txt(string name, Transform parent, string text = "")
        {
            Text t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// The label child is always named Text, which Show folds into the button's line. With no
        /// action given, no listener is added, so the button does nothing when clicked.
        /// </summary>
        static Button Btn(string name, Transform parent, string label, Action onClick = null)
        {
            Button b = Ui(name, parent).AddComponent<Button>();
            Txt("Text", b.transform, label);
            if (onClick != null) b.onClick.AddListener(() => onClick());
            return b;
        }

        /// <summary>
        /// Returns the same object so it can wrap a creation call. Once it is inactive, Find cannot
        /// reach it or any child beneath it.
        /// </summary>
        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        static void MainMenu()
        {
            var menu = Obj("MainMenu", null).AddComponent<MainMenuController>();
            Transform canvas = Ui("Canvas", null, typeof(Canvas), typeof(CanvasScaler)).transform;
            Transform characters = Ui("Characters", canvas).transform;
            string[] names = { "Mage", "Rogue", "Warrior" };
            var buttons = new Button[3];
            for (int i = 0; i < 3; i++)
            {
                // Copies i so each listener captures its own index. Capturing i itself would give
                // every button 3 once the loop ends.
                int index = i;
                buttons[i] = Btn(names[i], characters, names[i], () => menu.ChangeCharacter(index));
                var select = buttons[i].gameObject.AddComponent<CharSelectButton>();
                // The hover and select lights start inactive, as children of each character
                // button.
                select.hoverLights = Inactive(Txt("HoverLights", buttons[i].transform, "hover").gameObject);
                select.selectLights = Inactive(Txt("SelectLights", buttons[i].transform, "selected").gameObject);
            }
            // The buttons array follows the names order: Mage 0, Rogue 1, Warrior 2, the same
            // indexes the listeners pass to ChangeCharacter.
            menu.mageButton = buttons[0];
            menu.rogueButton = buttons[1];
            menu.warriorButton = buttons[2];
            // Reached by the host as "type Canvas/PlayerName NAME".
            menu.playerNameInput = Ui("PlayerName", canvas).AddComponent<InputField>();
            Btn("Play", canvas, "Play", menu.Play);
            // This Quit button gets no listener here.
            Btn("CloseButton", canvas, "Quit");
            Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
        }

        static void Lobby()
        {
            GameObject managerObject = Obj("LobbyManager", null);
            // The Prefabs holder is inactive, so the templates beneath it are not active in the
            // scene; they are only registered in spawnPrefabs.
            Transform prefabs = Inactive(Obj("Prefabs", managerObject.transform)).transform;
            var manager = managerObject.AddComponent<LobbyManager>();
            // The scene the manager switches to once the match goes online.
            manager.onlineScene = "GameScene";
            Transform nameLabel = Obj("NameLabel", prefabs, typeof(TextMesh), typeof(LabelController)).transform;
            Transform popup = Obj("Popup", prefabs, typeof(TextMesh), typeof(Popup)).transform;
            foreach (Type controller in new[] { typeof(MageController), typeof(RogueController), typeof(WarriorController) })
            {
                // The prefab is named from the controller type, so MageController gives Mage.
                // spawnPrefabs ends up ordered Mage, Rogue, Warrior, Drop, Chest.
                GameObject player = Obj(controller.Name.Replace("Controller", ""), prefabs, typeof(NetworkIdentity), typeof(AudioSource), typeof(BoxCollider));
                player.tag = "Player";
                Transform character = Obj("Character", player.transform).transform;
                Inactive(Obj("Thornmail", character));
                Transform labelPosition = Obj("NameLabelPosition", player.transform).transform;
                // The name label anchor sits 2.5 units above the player's origin.
                labelPosition.localPosition = new Vector3(0, 2.5f, 0);
                var pc = (PlayerController)player.AddComponent(controller);
                pc.nameLabelPosition = labelPosition;
                pc.nameLabelPrefab = nameLabel;
                pc.popupPrefab = popup;
                manager.spawnPrefabs.Add(player);
            }
            manager.spawnPrefabs.Add(Obj("Drop", prefabs, typeof(NetworkIdentity), typeof(Drop), typeof(BoxCollider)));
            GameObject chest = Obj("Chest", prefabs, typeof(NetworkIdentity), typeof(Chest));
            chest.tag = "Chest";
            // The chest's OPEN label exists but starts inactive.
            Inactive(Obj("3DLabel", chest.transform)).AddComponent<TextMesh>().text = "OPEN";
            manager.spawnPrefabs.Add(chest);
        }

        static void Game()
        {
            Transform map = Obj("Map", null).transform;
            // The array is sized from the row count and the first row's length; every row of Map
            // is 12 long.
            var tiles = new Tile[Map.Length, Map[0].Length];
            for (int i = 0; i < Map.Length; i++)
            {
                Transform row = Obj("Row" + i, map).transform;
                for (int j = 0; j < Map[i].Length; j++)
                {
                    GameObject tile = Obj("Tile", row, typeof(Renderer), typeof(BoxCollider));
                    // Row i runs along world x and column j along z, 3 units apart starting at 3.
                    // With the collider centre shifted by -1.5, tile (2, 5) covers x 6 to 9 and z
                    // 15 to 18. Its centre (7.5, 16.5) is where the host's "tile 2 5" aims.
                    tile.transform.position = new Vector3(3 * (i + 1), 0, 3 * (j + 1));
                    var box = tile.GetComponent<BoxCollider>();
                    box.center = new Vector3(-1.5f, 0, -1.5f);
                    // A thin 3 by 3 slab, so the downward ray meets only the tile it is over.
                    box.size = new Vector3(3, 0.2f, 3);
                    // Each tile gets its own new Material through sharedMaterial: black for '#',
                    // grey otherwise.
                    tile.GetComponent<Renderer>().sharedMaterial = new Material { color = Map[i][j] == '#' ? Color.black : Color.grey };
                    // Only non-'#' tiles get the Walkable tag, so chest and cover cells stay
                    // walkable tiles.
                    if (Map[i][j] != '#') tile.tag = "Walkable";
                    tiles[i, j] = tile.AddComponent<Tile>();
                }
            }

            GameObject camera = Obj("Main Camera", null, typeof(Camera), typeof(CameraController));
            camera.tag = "MainCamera";
            // Places the camera up and back from the map, pitched 30 degrees and turned 45
            // degrees.
            camera.transform.position = new Vector3(-20, 10, -20);
            camera.transform.rotation = Quaternion.Euler(30, 45, 0);
            Obj("Players", null);
            Obj("Chests", null);
            Obj("Covers", null);
            Transform scenePrefabs = Inactive(Obj("Prefabs", null)).transform;

            GameObject gm = Obj("GameManager", null, typeof(NetworkIdentity), typeof(AudioSource), typeof(EventManager));
            var mapController = gm.AddComponent<MapController>();
            // Stores rows then columns, which is (12, 12) here.
            mapController.mapSize = new Vector2(Map.Length, Map[0].Length);
            mapController.chestTiles = new List<Tile>();
            mapController.coverTiles = new List<Tile>();
            for (int i = 0; i < Map.Length; i++)
                for (int j = 0; j < Map[i].Length; j++)
                {
                    // Chest and cover tiles are collected in row-major order, matching the 'C' and
                    // 'V' cells of Map.
                    if (Map[i][j] == 'C') mapController.chestTiles.Add(tiles[i, j]);
                    if (Map[i][j] == 'V') mapController.coverTiles.Add(tiles[i, j]);
                }
            // The cover template sits under the inactive scene Prefabs holder.
            mapController.coverPrefab = Obj("Cover", scenePrefabs);
            mapController.coverPrefab.tag = "Cover";
            mapController.deathZoneMaterial = new Material { name = "DeathZone", color = new Color(0.5f, 0, 0.5f) };
            // With 12 rows, half is 6. The four zones are the quadrants spanning tiles 0 to 5 and
            // 6 to 11 on each axis.
            int half = Map.Length / 2;
            mapController.mapZonesStruct = new[]
            {
                Zone(0, 0, half - 1, half - 1), Zone(0, half, half - 1, Map.Length - 1),
                Zone(half, 0, Map.Length - 1, half - 1), Zone(half, half, Map.Length - 1, Map.Length - 1),
            };
            var gameManager = gm.AddComponent<GameManager>();
            // The mode is copied once here, so a mode command sent after this has no effect on
            // this GameManager.
            gameManager.gameMode = mode;
            var ui = gm.AddComponent<UIController>();
            gm.AddComponent<AbilityController>();
            Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));

            // Must follow the camera's creation, since BuildCanvas reads Camera.main, which finds
            // the active object tagged MainCamera.
            BuildCanvas(ui, scenePrefabs);
        }

        static MapController.MapZone Zone(int x0, int y0, int x1, int y1)
        {
            // Both corners are inclusive tile coordinates, as the caller passes half - 1 as an
            // end.
            return new MapController.MapZone { startTile = new Vector2(x0, y0), endTile = new Vector2(x1, y1) };
        }

        static GameObject CardPrefab(string name, Transform prefabs, bool inMenu)
        {
            GameObject card = Ui(name, prefabs);
            var display = card.AddComponent<CardDisplay>();
            // The card prefab and the menu card prefab differ only in this flag.
            display.inMenu = inMenu;
            display.name_text = Txt("Name", card.transform);
            display.description_text = Txt("Description", card.transform);
            display.artwork_image = Ui("Artwork", card.transform).AddComponent<Image>();
            display.cost_text = Txt("Cost", card.transform);
            display.attack_text = Txt("Attack", card.transform);
            display.defense_text = Txt("Defense", card.transform);
            // The glow and the discard holder start inactive, so neither shows until the game
            // turns it on.
            display.glow = Inactive(Ui("Glow", card.transform)).AddComponent<Image>();
            Btn("discardButton", Inactive(Ui("Discard", card.transform)).transform, "Change");
            return card;
        }

        static void BuildCanvas(UIController ui, Transform prefabs)
        {
            Transform canvas = Ui("Canvas", null, typeof(Canvas)).transform;
            // The 1920 by 1080 reference matches the stub Screen's size.
            canvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            // The CanvasRenderer lets Show hide the notifier's text while its alpha is 0.
            Txt("TurnNotifier", canvas).gameObject.AddComponent<CanvasRenderer>();
            // GetComponent needs the camera from Game to exist already; CameraButton then calls
            // its ElevateCamera.
            CameraController cam = Camera.main.GetComponent<CameraController>();
            Btn("CameraButton", canvas, "Elevate Camera", cam.ElevateCamera);
            // The same Card template serves both the hand's Deck and the CardPicker.
            GameObject cardPrefab = CardPrefab("Card", prefabs, false);
            ui.menuCardPrefab = CardPrefab("MenuCard", prefabs, true);

            // Spawn zone choice
            ui.spawnMapCanvas = Inactive(Ui("SpawnCanvas", canvas));
            Transform zones = Ui("BG", ui.spawnMapCanvas.transform).transform;
            // One button for each SpawnZone name, with no listeners added here.
            foreach (string zone in Enum.GetNames(typeof(MapController.SpawnZone))) Btn(zone, zones, zone);
            Btn("ReadyButton", ui.spawnMapCanvas.transform, "Ready");

            // Player HUD; its child order is what ToggleHUDVisibility counts on
            ui.playerHUDCanvas = Ui("PlayerHUD", canvas);
            Transform hud = ui.playerHUDCanvas.transform;
            ui.hideButton = Btn("HideButton", hud, "Hide Hud");
            ui.statsCanvas = Ui("Stats", hud);
            Transform stats = ui.statsCanvas.transform;
            Txt("HPLabel", stats, "HP");
            ui.hpNum = Txt("HP", stats);
            ui.hpBar = Ui("HPBar", stats).AddComponent<Slider>();
            Txt("ShieldLabel", stats, "Shield");
            ui.shieldNum = Txt("Shield", stats, "0");
            ui.shieldBar = Ui("ShieldBar", stats).AddComponent<Slider>();
            Txt("APLabel", stats, "AP");
            ui.apNum = Txt("AP", stats);
            ui.hideStatsButton = Btn("HideStatsButton", stats, "Stats");
            ui.actionMenuButton = Btn("ActionMenuButton", hud, "Actions");
            ui.actionCanvas = Ui("Actions", hud);
            ui.moveButton = Btn("MoveButton", ui.actionCanvas.transform, "Move");
            ui.attackButton = Btn("AttackButton", ui.actionCanvas.transform, "Attack");
            // A Kills holder nested in MatchInfo/MatchInfoContent, holding a Label and a Text
            // starting at 0.
            Transform kills = Ui("Kills", Ui("MatchInfoContent", Ui("MatchInfo", hud).transform).transform).transform;
            Txt("Label", kills, "Kills");
            Txt("Text", kills, "0");
            Transform turnTimer = Ui("TurnTimer", hud).transform;
            // The red InTurn image under TurnTimer/PlayerTurn.
            Ui("InTurn", Ui("PlayerTurn", turnTimer).transform, typeof(Image)).GetComponent<Image>().color = Color.red;
            ui.turnTime = Txt("Time", turnTimer);
            GameObject pause = Inactive(Ui("PauseCanvas", canvas));
            ui.pauseCanvas = pause;
            // The listener captures the local pause object, so Menu shows the pause canvas
            // directly.
            Btn("MenuButton", hud, "Menu", () => pause.SetActive(true));
            // The deck bar and its buttons start inactive.
            GameObject deckBar = Inactive(Ui("DeckBar", hud));
            ui.deckOptionsButton = Btn("DeckOptionsButton", deckBar.transform, "Deck");
            ui.deckCanvas = Ui("DeckOptions", deckBar.transform);
            ui.shuffleButton = Btn("ShuffleButton", ui.deckCanvas.transform, "Shuffle");
            ui.discardButton = Btn("DiscardButton", ui.deckCanvas.transform, "Change Card");
            ui.showDeckButton = Btn("ShowDeckButton", ui.deckCanvas.transform, "View Deck");
            ui.handCanvas = Ui("Hand", hud);
            var deck = ui.handCanvas.AddComponent<Deck>();
            deck.cardPrefab = cardPrefab;
            deck.cardSlot = new GameObject[3];
            // Three empty hand slots, Slot0 to Slot2, for the Deck to fill with cards.
            for (int i = 0; i < 3; i++) deck.cardSlot[i] = Ui("Slot" + i, ui.handCanvas.transform);
            // The No Mana text starts inactive.
            Inactive(Txt("No Mana Text", hud, "No Mana").gameObject).AddComponent<NoMana>();
            ui.endTurnButton = Btn("EndTurnButton", hud, "End Turn");

            // Turn list and match timer
            ui.turnsCanvas = Ui("Turns", canvas);
            // The turn list's name template sits under the inactive scene Prefabs holder.
            ui.turnsCanvas.AddComponent<UITurnController>().namePrefab = Txt("Name", prefabs).gameObject;
            Ui("PlayersNames", ui.turnsCanvas.transform);
            ui.matchTimeCanvas = Ui("MatchTime", canvas);
            Txt("TimerText", ui.matchTimeCanvas.transform, "00:00");
            ui.matchTimeCanvas.AddComponent<MatchTimer>();

            // Card picker
            ui.cardPickerCanvas = Inactive(Ui("CardPicker", canvas));
            Ui("Content", ui.cardPickerCanvas.transform);
            var picker = ui.cardPickerCanvas.AddComponent<CardPicker>();
            picker.cardPrefab = cardPrefab;
            // The button label starts at a count of 0.
            picker.pickCardsButton = Btn("PickButton", ui.cardPickerCanvas.transform, "ADD CARDS (0)");

            // Deck view
            ui.showDeckCanvas = Inactive(Ui("ShowDeck", canvas));
            Txt("NumberOfCards", ui.showDeckCanvas.transform);
            ui.deckViewport = Ui("Viewport", ui.showDeckCanvas.transform);

            // Pause and options
            ui.resumeButton = Btn("ResumeButton", pause.transform, "Resume");
            ui.optionsButton = Btn("OptionsButton", pause.transform, "Options");
            ui.goToButton = Btn("GoToButton", pause.transform, "Go To");
            ui.optionsCanvas = Inactive(Ui("OptionsCanvas", canvas));
            // Back calls ui.ToggleOptions directly.
            Btn("BackButton", ui.optionsCanvas.transform, "Back", ui.ToggleOptions);

            // End of match
            ui.endMatchCanvas = Inactive(Ui("EndMatch", canvas));
            Transform end = ui.endMatchCanvas.transform;
            // Every end-of-match element starts inactive except the Exit and Return to Lobby
            // buttons.
            Inactive(Txt("Victory", end, "VICTORY").gameObject);
            Txt("KillerPlayerName", Inactive(Ui("Killer", end)).transform);
            Txt("Position", Inactive(Ui("PlayerPosition", end)).transform);
            Txt("KillsNum", Inactive(Ui("Kills", end)).transform);
            Inactive(Txt("WaitText", end, "Waiting for the match to end").gameObject);
            Btn("ExitButton", end, "Exit");
            Btn("ReturnLobbyButton", end, "Return to Lobby");
        }
    }
}
