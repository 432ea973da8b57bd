/*
 * Plays the match jobs through typed commands, then pins down the game rules by comparing the
 * printed 12×12 map and HUD lines. Start hosts Alice as a Warrior and can add cards to her deck.
 * It then joins Bob and optionally Carol, readies them on fixed tiles and checks that Alice is in
 * turn. Place moves players, and Grid, Window and Count cut the map out of the screen, indexed
 * [x][y]. On that map 'A' and 'B' mark players, 'g' the move range, 'r' a card's range, 'a' its
 * effect area and '~' the death zone. Play casts one card and Pass runs a whole round back to
 * Alice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 10 to 21 of JOBS.md played through the host's commands, then the rules they rest on.
    /// Alice (Warrior) hosts and is the local player; Bob (Rogue) and Carol (Mage) join.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Slot path prefix; callers append the slot digit and "/Card(Clone)". Unlike DeckBar it
        /// has no command word.
        /// </summary>
        const string Hand = "Canvas/PlayerHUD/Hand/Slot";
        /// <summary>
        /// Already a full click command prefix, so callers append only the button path.
        /// </summary>
        const string DeckBar = "click Canvas/PlayerHUD/DeckBar/";

        /// <summary>Hosts, lets the others join (Alice may get cards first), all ready: Alice's turn.</summary>
        static Game Start(GameManager.GameMode mode = GameManager.GameMode.TEST, bool carol = false, params string[] cards)
        {
            // The mode is passed to Hosted, and it decides Alice's starting deck.
            var g = Game.Hosted("Warrior", "Alice", mode);
            // Cards load from Resources under Cards by a path such as "Basic/Heal" and are added
            // before anyone joins.
            foreach (string c in cards) Game.Player("Alice").deck.AddCard((Card)Resources.Load("Cards/" + c));
            g.Run("join Rogue Bob");
            if (carol) g.Run("join Mage Carol");
            // Alice readies in the default zone; Bob readies on tile (9, 9), and Carol, when
            // present, on (10, 10).
            g.Run("wait 0.1", "click Canvas/SpawnCanvas/ReadyButton", "cmd Bob CmdPlayerReady 9 9");
            if (carol) g.Run("cmd Carol CmdPlayerReady 10 10");
            g.Run("wait 0.5");
            // Every test starts in Alice's turn, so a failure here points at setup rather than at
            // the job.
            Assert.True(Game.Player("Alice").inTurn);
            return g;
        }

        /// <summary>Puts a player on a tile: the local one through MapController, another by its own command.</summary>
        static void Place(Game g, string name, int x, int y)
        {
            PlayerController p = Game.Player(name);
            if (p.isLocalPlayer)
            {
                // The old tile's occupant is cleared first so it no longer holds Alice once she
                // stands elsewhere.
                p.currentTile.playerAbove = null;
                GameManager.MapController.SetPlayerPosition(p, new Vector2(x, y));
                // Both the map (SetPlayerPosition) and the player (SetMapPosition) are given the
                // new tile.
                p.SetMapPosition(new Vector2(x, y));
            }
            else g.Run("cmd " + name + " CmdSetPlayerPos " + x + " " + y);
            // A short wait lets the move, or a remote player's command, take effect before the
            // screen is read.
            g.Run("wait 0.05");
        }

        static string[] Grid(Game g)
        {
            // Skips the first screen line, keeps the 12 map rows and drops each row's
            // three-character prefix, so Grid(g)[x][y] is tile (x, y).
            return g.Screen().Split('\n').Skip(1).Take(12).Select(l => l.TrimEnd('\r').Substring(3)).ToArray();
        }

        /// <summary>Rows r0..r1, columns c0..c1 of the printed map, rows joined by '|'.</summary>
        static string Window(Game g, int r0, int r1, int c0, int c1)
        {
            // For example Window(g, 1, 3, 1, 3) takes rows 1 to 3 and characters 1 to 3 of each,
            // giving ".r.|rAB|.r#" in Job13.
            return string.Join("|", Grid(g).Skip(r0).Take(r1 - r0 + 1).Select(r => r.Substring(c0, c1 - c0 + 1)));
        }

        static int Count(Game g, char c) { return Grid(g).Sum(r => r.Count(x => x == c)); }

        static List<string> HandNames(Game g)
        {
            // Captures each hand card's name in screen order; empty slots print no Name line and
            // are skipped.
            return Regex.Matches(g.Screen(), @"Hand/Slot\d/Card\(Clone\)/Name: (.*)").Select(m => m.Groups[1].Value.TrimEnd('\r')).ToList();
        }

        static List<string> DeckNames(PlayerController p)
        {
            var cards = new List<Card>();
            // GetDeck fills the list through ref. A card in hand or played still counts (12 stays
            // 12 after Job13's Slash), and sorting makes the comparisons ignore order.
            p.deck.GetDeck(ref cards);
            return cards.Select(c => c.name).OrderBy(n => n).ToList();
        }

        static void Play(Game g, int slot, int x, int y)
        {
            // Q raises the hand, the first click selects the card, the tile click casts it, and a
            // second lets the ability resolve.
            g.Run("key Q", "click " + Hand + slot + "/Card(Clone)", "tile " + x + " " + y, "wait 1");
        }

        /// <summary>Alice ends her turn with the button, then Bob his: Alice's next turn has started.</summary>
        static void Pass(Game g)
        {
            // Each 1.1 s wait covers the pause before the next turn starts.
            g.Run("click Canvas/PlayerHUD/EndTurnButton", "wait 1.1", "cmd Bob EndTurn", "wait 1.1");
        }

        static string Line(Game g, string part)
        {
            // Single fails if no line, or more than one, contains the text.
            return g.Screen().Split('\n').Single(l => l.Contains(part)).TrimEnd('\r');
        }

        /// <summary>
        /// Transform.Find takes a slash path relative to Canvas.
        /// </summary>
        static Transform Ui(string path) { return GameObject.Find("Canvas").transform.Find(path); }

        static Vector3 Offset(CameraController cam, Transform t)
        {
            // Where the camera sits when it frames t: t's position plus the controller's x offset,
            // height and z offset.
            return t.position + new Vector3(cam.offset_x, cam.height, cam.offset_z);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Allows 0.02 world units for float drift after smooth camera movement.
            Assert.True(Vector3.Distance(expected, actual) < 0.02f, "expected " + expected + " but was " + actual);
        }

        // ------------------------------------------------------------------ jobs 10 to 21

        [Fact]
        public void Job10_MoveModeShowsTheRangeAndAClickWalksForOneAp()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            Place(g, "Alice", 10, 10);
            // Bob is moved to the far corner so he does not touch Alice's move range.
            Place(g, "Bob", 0, 0);
            g.Run("key Space");
            // Move mode marks 16 reachable tiles around (10, 10) with 'g'.
            Assert.Equal(16, Count(g, 'g'));
            // Hovering a reachable tile marks it 'y'.
            g.Run("hover 10 7");
            Assert.Equal('y', Grid(g)[10][7]);
            // Walking three tiles costs one AP (3 to 2) and starts the camera moving to the new
            // spot at its x offset.
            g.Run("tile 10 7", "wait 2");
            Assert.Equal(new Vector2(10, 7), a.currentMapPos);
            Assert.Equal('A', Grid(g)[10][7]);
            Assert.Contains("Stats/AP: 2/3", g.Screen());
            Assert.True(a.cam.moving);
            Assert.Equal(a.transform.position.x + a.cam.offset_x, a.cam.targetPosX);
            a.movementCost = 3; // the inspector value, above the AP left
            // A movementCost of 3 is above the 2 AP left, so the move is refused with the No Mana
            // notice and nothing changes.
            g.Run("key Space", "tile 10 9", "wait 0.5");
            Assert.Contains("No Mana Text: No Mana", g.Screen());
            Assert.Equal(new Vector2(10, 7), a.currentMapPos);
            Assert.Contains("Stats/AP: 2/3", g.Screen());
        }

        [Fact]
        public void Job11_StoppingNextToAChestOffersThreeCardsAndAddsThePickedOne()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            // Stepping from (4, 2) to (4, 3) stops next to the chest at (4, 4).
            Place(g, "Alice", 4, 2);
            g.Run("key Space", "tile 4 3", "wait 2");
            Transform content = Ui("CardPicker/Content");
            // The offered cards come from the Warrior and Basic folders.
            var pool = Resources.LoadAll<Card>("Cards/Warrior").Concat(Resources.LoadAll<Card>("Cards/Basic")).Select(c => c.name);
            Assert.Equal(3, content.childCount);
            for (int i = 0; i < 3; i++) Assert.Contains(content.GetChild(i).GetComponent<CardDisplay>().card.name, pool);
            Assert.Contains("[Canvas/CardPicker/PickButton] ADD CARDS (0)", g.Screen());
            // Clicking an offered card lights its Glow and adds one to the count on the button.
            g.Run("click Canvas/CardPicker/Content/Card(Clone)");
            Assert.True(content.GetChild(0).Find("Glow").gameObject.activeSelf);
            Assert.Contains("ADD CARDS (1)", g.Screen());
            string picked = content.GetChild(0).GetComponent<CardDisplay>().card.name;
            int before = DeckNames(a).Count(n => n == picked);
            // Picking closes the picker, adds one copy to the 12-card deck and removes the chest,
            // leaving one in the Chests group.
            g.Run("click Canvas/CardPicker/PickButton");
            Assert.DoesNotContain("CardPicker", g.Screen());
            Assert.Equal(13, DeckNames(a).Count);
            Assert.Equal(before + 1, DeckNames(a).Count(n => n == picked));
            Assert.Equal('.', Grid(g)[4][4]);
            Assert.Equal(1, GameObject.Find("Chests").transform.childCount);
        }

        [Fact]
        public void Job12_TheDeckDependsOnTheGameModeAndTheHandFillsUpToThree()
        {
            // TEST gives every card once, listed here in the sorted order DeckNames returns.
            var test = new[] { "Arcane Bomb", "Basic Fist", "Blizzard", "Demon Cut", "Fireball", "Heal", "Shield", "Slash", "Stab", "Teleport", "Thornmail", "Throw Knife" };
            // For each mode, the sorted deck and then the starting hand. NORMAL starts with one
            // Basic Fist, SURVIVAL with nothing, and TEST with all twelve and a fixed hand.
            var modes = new Dictionary<GameManager.GameMode, string[][]>
            {
                { GameManager.GameMode.NORMAL, new[] { new[] { "Basic Fist" }, new[] { "Basic Fist" } } },
                { GameManager.GameMode.SURVIVAL, new[] { new string[0], new string[0] } },
                { GameManager.GameMode.TEST, new[] { test, new[] { "Demon Cut", "Thornmail", "Slash" } } },
            };
            foreach (var mode in modes)
            {
                // Each mode hosts a fresh Game as a Mage, so the TEST hand does not follow the
                // chosen class.
                Game g = Game.Hosted("Mage", "Alice", mode.Key);
                Assert.Equal(mode.Value[0], DeckNames(Game.Player("Alice")));
                Assert.Equal(mode.Value[1], HandNames(g));
            }
        }

        [Fact]
        public void Job13_PlayingACardShowsItsAreasPaysItsCostAndGoesToTheGraveyard()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice"), b = Game.Player("Bob");
            Place(g, "Alice", 2, 2);
            Place(g, "Bob", 2, 3);
            Transform hand = GameManager.UIController.handCanvas.transform;
            // Q lifts the hand canvas from y 140 to 300.
            Assert.Equal(140, hand.position.y);
            g.Run("key Q");
            Assert.Equal(300, hand.position.y);
            g.Run("click " + Hand + "0/Card(Clone)"); // Demon Cut: cross range 1
            Assert.True(Ui("PlayerHUD/Hand/Slot0/Card(Clone)/Glow").gameObject.activeSelf);
            // Demon Cut marks Alice's open neighbours 'r'; Bob's neighbouring tile still prints
            // 'B'.
            Assert.Equal(".r.|rAB|.r#", Window(g, 1, 3, 1, 3));
            g.Run("click " + Hand + "2/Card(Clone)"); // Slash: its own tile, a square around
            Assert.False(Ui("PlayerHUD/Hand/Slot0/Card(Clone)/Glow").gameObject.activeSelf);
            Assert.True(Ui("PlayerHUD/Hand/Slot2/Card(Clone)/Glow").gameObject.activeSelf);
            // Selecting another card deselects the first and clears its range marks.
            Assert.Equal(0, Count(g, 'r'));
            g.Run("hover 2 2");
            // Hovering Alice's own tile shows Slash's area as 'a' on the open tiles of the square
            // around her, while players and walls keep their letters.
            Assert.Equal("aaa|aAB|aa#", Window(g, 1, 3, 1, 3));
            g.Run("tile 2 2");
            // Casting spawns the Slash ability object at once, spends 2 AP and takes Bob from 100
            // to 80.
            Assert.Equal("Slash(Clone)", Object.FindObjectOfType<Ability>().name);
            Assert.Contains("Stats/AP: 1/3", g.Screen());
            Assert.Equal(80, b.healthPoints);
            g.Run("wait 1");
            // A second later Slash has left the hand and no card replaces it during the turn,
            // while the deck still counts 12.
            Assert.Equal(new[] { "Demon Cut", "Thornmail" }, HandNames(g));
            Assert.Equal(12, DeckNames(a).Count);
            Assert.Equal(PlayerController.State.IDLE, a.state);
        }

        [Fact]
        public void Job14_DamageTakesTheShieldFirstAndAKillOpensThePicker()
        {
            var g = Start(carol: true);
            PlayerController b = Game.Player("Bob"), c = Game.Player("Carol");
            Place(g, "Alice", 2, 2);
            Place(g, "Bob", 2, 3);
            Place(g, "Carol", 3, 2);
            // Bob gets 15 shield, and Carol takes 90 with no attacker, which leaves her 10 HP.
            g.Run("cmd Bob CmdShield 15 Bob", "cmd Carol CmdDealDamage 90 Carol none");
            // Slash deals 20. Bob's 15 shield absorbs first and the other 5 reach his health (100
            // to 95), with one popup for each part. Carol's 10 HP are not enough, and she dies.
            g.Run("key Q", "click " + Hand + "2/Card(Clone)", "tile 2 2");
            string s = g.Screen();
            Assert.Equal(0, b.shieldPoints);
            Assert.Equal(95, b.healthPoints);
            Assert.Contains("Popup(Clone): - 15", s);
            Assert.Contains("Popup(Clone): - 5", s);
            Assert.Equal(PlayerController.State.DEAD, c.state);
            // The kill counts for Alice and opens the card picker; Carol leaves the turn list and
            // her tile is cleared.
            Assert.Contains("Kills/Text: 1", s);
            Assert.Contains("[Canvas/CardPicker/PickButton] ADD CARDS (0)", s);
            Assert.DoesNotContain("PlayersNames/Name(Clone): Carol", s);
            Assert.Equal('.', Grid(g)[3][2]);
        }

        [Fact]
        public void Job15_HealShieldThornmailAndTeleportCards()
        {
            // SURVIVAL starts with an empty deck, so the hand is the added cards: Heal, Shield and
            // Thornmail, with Teleport drawn later.
            var g = Start(GameManager.GameMode.SURVIVAL, false, "Basic/Heal", "Basic/Shield", "Warrior/Thornmail", "Rogue/Teleport");
            PlayerController a = Game.Player("Alice");
            Place(g, "Alice", 2, 2);
            // Bob's 30 damage leaves Alice 70; Heal then brings her to 90, and Shield gives 15.
            g.Run("cmd Bob CmdDealDamage 30 Alice Bob");
            Play(g, 0, 2, 2);
            Play(g, 1, 2, 2);
            Assert.Contains("Stats/HP: 90", g.Screen());
            Assert.Contains("Stats/Shield: 15", g.Screen());
            Assert.False(a.inTurn); // no AP left
            // Bob hands the turn back so Alice can play Thornmail from slot 2.
            g.Run("wait 0.2", "cmd Bob EndTurn", "wait 1.1");
            Play(g, 2, 2, 2);
            // Thornmail lasts three turns and loses one at each of Alice's turn starts.
            Assert.Equal(3, a.thornmailTurns);
            Pass(g);
            Assert.Equal(2, a.thornmailTurns);
            Place(g, "Bob", 4, 2);
            // The AP text and the hand are saved to show that the refused teleports cost nothing.
            string ap = Regex.Match(g.Screen(), "Stats/AP: .*").Value;
            var hand = HandNames(g);
            g.Run("key Q", "click " + Hand + "0/Card(Clone)", "tile 4 2", "wait 1", "tile 3 3", "wait 1"); // Bob's tile, a wall
            Assert.Equal(new Vector2(2, 2), a.currentMapPos);
            Assert.Equal(ap, Regex.Match(g.Screen(), "Stats/AP: .*").Value);
            Assert.Equal(hand, HandNames(g));
            g.Run("tile 6 2", "wait 1"); // four tiles away, over the wall
            Assert.Equal(new Vector2(6, 2), a.currentMapPos);
            Assert.Equal('A', Grid(g)[6][2]);
            Assert.Equal('.', Grid(g)[2][2]);
            // Teleporting the local player moves the camera target to the usual offset above her.
            Assert.Equal(Offset(a.cam, a.transform).z, a.cam.targetPosZ);
            PlayerController b = Game.Player("Bob");
            GameManager.MapController.Teleport(b, new Vector2(8, 2)); // a player that is not the local one
            // Teleport on a remote player also updates the target tile's occupant and the printed
            // map.
            Assert.Equal(b, GameManager.MapController.GetTileAt(new Vector2(8, 2)).playerAbove);
            Assert.Equal(('A', 'B'), (Grid(g)[6][2], Grid(g)[8][2]));
        }

        [Fact]
        public void Job16_ViewTheDeckChangeACardAndShuffle()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            g.Run("key Q", DeckBar + "DeckOptionsButton", DeckBar + "DeckOptions/ShowDeckButton");
            string s = g.Screen();
            // The deck view prints 12/50 and lists the cards in deck order, not sorted.
            Assert.Contains("Canvas/ShowDeck/NumberOfCards: 12/50", s);
            var shown = Regex.Matches(s, @"MenuCard\(Clone\)(?:#\d+)?/Name: (.*)").Select(m => m.Groups[1].Value.TrimEnd('\r'));
            Assert.Equal(new[] { "Basic Fist", "Heal", "Shield", "Demon Cut", "Thornmail", "Slash", "Teleport", "Stab", "Throw Knife", "Fireball", "Blizzard", "Arcane Bomb" }, shown);
            // The second ShowDeck click closes the view, and Discard puts Change buttons on the
            // hand cards.
            g.Run(DeckBar + "DeckOptions/ShowDeckButton", DeckBar + "DeckOptions/DiscardButton");
            Assert.Contains("[" + Hand + "0/Card(Clone)/Discard/discardButton] Change", g.Screen());
            // Changing Demon Cut costs 1 AP (3 to 2) and puts Teleport in its place; afterwards
            // the Change buttons are gone.
            g.Run("click " + Hand + "0/Card(Clone)/Discard/discardButton", "wait 0.1");
            Assert.Equal(new[] { "Teleport", "Thornmail", "Slash" }, HandNames(g));
            Assert.Contains("Stats/AP: 2/3", g.Screen());
            Assert.DoesNotContain("discardButton", g.Screen());
            var deck = DeckNames(a);
            // Shuffling costs the remaining 2 AP and deals a new hand while the deck's contents
            // stay the same.
            g.Run(DeckBar + "DeckOptions/ShuffleButton", "wait 0.1");
            Assert.Contains("Stats/AP: 0/3", g.Screen());
            Assert.Equal(new[] { "Slash", "Teleport", "Arcane Bomb" }, HandNames(g)); // seed 1
            Assert.Equal(deck, DeckNames(a));
        }

        [Fact]
        public void Job17_FromTheSecondRoundTheDeathZoneHurtsAtTurnStart()
        {
            var g = Start();
            // The corner (0, 0) is on the outer ring.
            Place(g, "Alice", 0, 0);
            Assert.Equal(0, Count(g, '~'));
            // After a full round the outer ring of 44 tiles becomes death zone, printed as 43 '~'
            // plus Alice's 'A', and she takes 15 at her turn start.
            Pass(g);
            Assert.Equal("A~~~~~~~~~~~", Grid(g)[0]);
            Assert.Equal("~..........~", Grid(g)[1]);
            Assert.Equal(43, Count(g, '~'));
            Assert.Contains("Stats/HP: 85", g.Screen());
            Assert.Contains("Popup(Clone): - 15", g.Screen());
        }

        [Fact]
        public void Job18_DefeatScreenTurnPassesAndTheLastOneStandingWins()
        {
            var g = Start(carol: true);
            // Bob kills Alice while all three are alive, so she finishes #3 with no kills and
            // waits for the match to end.
            g.Run("cmd Bob CmdDealDamage 100 Alice Bob");
            string s = g.Screen();
            Assert.Contains("Canvas/EndMatch/Killer/KillerPlayerName: Killed By Bob", s);
            Assert.Contains("Canvas/EndMatch/PlayerPosition/Position: #3", s);
            Assert.Contains("Canvas/EndMatch/Kills/KillsNum: 0", s);
            Assert.Contains("Canvas/EndMatch/WaitText: Waiting for the match to end", s);
            Assert.Contains("[Canvas/EndMatch/ReturnLobbyButton] Return to Lobby (disabled)", s);
            // Alice's turn passes to Bob after her death.
            g.Run("wait 1.1");
            Assert.True(Game.Player("Bob").inTurn);
            // Bob kills Carol and is left alone. Exit stays disabled at first, then enables along
            // with Return to Lobby, which leads back to the menu.
            g.Run("cmd Bob CmdDealDamage 100 Carol Bob", "wait 0.5");
            Assert.Equal("[Canvas/EndMatch/ExitButton] Exit (disabled)", Line(g, "EndMatch/ExitButton"));
            g.Run("wait 0.6");
            Assert.Equal("[Canvas/EndMatch/ExitButton] Exit", Line(g, "EndMatch/ExitButton"));
            Assert.Equal("[Canvas/EndMatch/ReturnLobbyButton] Return to Lobby", Line(g, "EndMatch/ReturnLobbyButton"));
            Assert.DoesNotContain("WaitText", g.Screen());
            g.Run("click Canvas/EndMatch/ReturnLobbyButton");
            Assert.Contains("[Canvas/Play] Play", g.Screen());

            // A fresh match: Bob is brought to 10 HP, so Alice's Slash kills him and she wins with
            // one kill and no killer line.
            g = Start();
            Place(g, "Alice", 2, 2);
            Place(g, "Bob", 2, 3);
            g.Run("cmd Bob CmdDealDamage 90 Bob none");
            Play(g, 2, 2, 2);
            s = g.Screen();
            Assert.Contains("Canvas/EndMatch/Victory: VICTORY", s);
            Assert.Contains("Canvas/EndMatch/Kills/KillsNum: 1", s);
            Assert.DoesNotContain("KillerPlayerName", s);
        }

        [Fact]
        public void Job19_HudControlsToggleAndRightClickCancels()
        {
            var g = Start();
            UIController ui = GameManager.UIController;
            // Hiding the HUD removes the stats and the move button but keeps End Turn and the
            // hand.
            g.Run("click Canvas/PlayerHUD/HideButton");
            string s = g.Screen();
            Assert.Contains("[Canvas/PlayerHUD/HideButton] Show Hud", s);
            Assert.DoesNotContain("Stats/HP:", s);
            Assert.DoesNotContain("MoveButton", s);
            Assert.Contains("EndTurnButton", s);
            Assert.Contains("Hand/Slot0/Card(Clone)/Name: Demon Cut", s);
            g.Run("click Canvas/PlayerHUD/HideButton");
            Assert.Contains("Stats/HP: 100", g.Screen());
            float y = ui.statsCanvas.transform.position.y;
            // Hide Stats moves the stats canvas down 100 units, and a second click moves it back.
            g.Run("click Canvas/PlayerHUD/Stats/HideStatsButton");
            Assert.Equal(y - 100, ui.statsCanvas.transform.position.y);
            g.Run("click Canvas/PlayerHUD/Stats/HideStatsButton");
            Assert.Equal(y, ui.statsCanvas.transform.position.y);
            // The action menu toggle hides the move button.
            g.Run("click Canvas/PlayerHUD/ActionMenuButton");
            Assert.DoesNotContain("MoveButton", g.Screen());
            // The deck options button shows and hides the Shuffle button.
            g.Run("click Canvas/PlayerHUD/ActionMenuButton", "key Q", DeckBar + "DeckOptionsButton");
            Assert.Contains("[Canvas/PlayerHUD/DeckBar/DeckOptions/ShuffleButton] Shuffle", g.Screen());
            g.Run(DeckBar + "DeckOptionsButton");
            Assert.DoesNotContain("ShuffleButton", g.Screen());
            // Options opens from the pause menu; Back and Resume close one layer each and leave
            // the UI idle.
            g.Run("click Canvas/PlayerHUD/MenuButton", "click Canvas/PauseCanvas/OptionsButton");
            Assert.Contains("[Canvas/OptionsCanvas/BackButton] Back", g.Screen());
            g.Run("click Canvas/OptionsCanvas/BackButton");
            Assert.DoesNotContain("BackButton", g.Screen());
            g.Run("click Canvas/PauseCanvas/ResumeButton");
            Assert.DoesNotContain("PauseCanvas", g.Screen());
            Assert.Equal(UIController.UIState.IDLE, ui.state);
            g.Run("key Space");
            Assert.NotEqual(0, Count(g, 'g'));
            // A right click cancels move mode, clearing the 'g' marks and returning Alice to IDLE.
            g.Run("rclick");
            Assert.Equal(0, Count(g, 'g'));
            Assert.Equal(PlayerController.State.IDLE, Game.Player("Alice").state);
        }

        [Fact]
        public void Job20_CameraTeleportsMovesPointToPointAndElevates()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice"), b = Game.Player("Bob");
            CameraController cam = a.cam;
            Near(Offset(cam, a.transform), cam.transform.position); // teleported at match start
            Vector3 start = cam.transform.position;
            // MoveCamera eases toward Bob, so halfway the camera is more than a unit from both
            // ends.
            cam.MoveCamera(b.transform);
            g.Run("wait 0.5");
            Vector3 half = cam.transform.position;
            Assert.True(Vector3.Distance(half, start) > 1 && Vector3.Distance(half, Offset(cam, b.transform)) > 1);
            cam.MoveCamera(a.transform); // ignored while moving
            // Ten seconds is ample for the move to end exactly at Bob's offset.
            g.Run("wait 10");
            Assert.False(cam.moving);
            Near(Offset(cam, b.transform), cam.transform.position);
            Vector3 low = cam.transform.position;
            // Elevating moves the camera back along its forward axis by elevation, and lowering
            // returns it to the same spot.
            g.Run("click Canvas/CameraButton", "wait 9");
            Assert.True(cam.isElevated);
            Near(low - cam.transform.forward * cam.elevation, cam.transform.position);
            g.Run("click Canvas/CameraButton", "wait 9");
            Assert.False(cam.isElevated);
            Near(low, cam.transform.position);
        }

        [Fact]
        public void Job21_LabelsFaceTheCameraPopupsRiseAndGoNoticeHides()
        {
            var g = Start();
            PlayerController b = Game.Player("Bob");
            Place(g, "Alice", 2, 2);
            Transform cam = Camera.main.transform;
            // With the camera tilted, a label's forward must end up almost parallel to the
            // camera's.
            cam.rotation = Quaternion.Euler(60, 10, 0);
            g.Run("wait 0.05");
            Assert.Contains("NameLabel(Clone): Bob", g.Screen());
            Assert.True(Vector3.Dot(b.nameLabel.transform.forward, cam.forward) > 0.999f);
            // A shield popup reads "+ 15", rises within half a second and is destroyed within 0.8
            // s.
            g.Run("cmd Bob CmdShield 15 Bob");
            Popup popup = Object.FindObjectOfType<Popup>();
            Assert.Equal("+ 15", popup.GetComponent<TextMesh>().text);
            float y = popup.transform.position.y;
            g.Run("wait 0.5");
            Assert.True(popup.transform.position.y > y);
            g.Run("wait 0.3");
            Assert.False(popup);
            Play(g, 2, 2, 2); // Slash: one AP left
            g.Run("click " + Hand + "0/Card(Clone)", "tile 2 1"); // Demon Cut costs three
            Assert.Contains("No Mana Text: No Mana", g.Screen());
            // The No Mana notice is still up after 0.9 s and gone after 1.1 s.
            g.Run("wait 0.9");
            Assert.Contains("No Mana", g.Screen());
            g.Run("wait 0.2");
            Assert.DoesNotContain("No Mana", g.Screen());
        }

        // ------------------------------------------------------------------ the rules

        [Fact]
        public void MoveRangeIsBlockedByPlayersCoversAndWallsAndTheWalkGoesAround()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            Place(g, "Alice", 3, 6);
            Place(g, "Bob", 2, 6);
            g.Run("key Space");
            // Move range from (3, 6) with Bob at (2, 6), rows 1 to 6 and columns 0 to 9: Bob's
            // 'B', the '#' walls and the 'C' cover carry no 'g'.
            Assert.Equal(".....g.g..|....ggBgg.|...#ggAgV.|....Cgggg.|.....##g..|.....##...", Window(g, 1, 6, 0, 9));
            // Choosing (1, 5) marks the path as 'b' on (3, 5), (2, 5) and (1, 5).
            g.Run("tile 1 5");
            Assert.Equal(".....b.g..|....gbBgg.|...#gb.gV.", Window(g, 1, 3, 0, 9));
            var walked = new List<Vector2Int>();
            // Samples Alice's tile every 0.05 s for 3 s from her world position divided by the
            // tile size of 3, recording each change.
            for (int i = 0; i < 60; i++)
            {
                g.Run("wait 0.05");
                var at = new Vector2Int((int)(a.transform.position.x / 3), (int)(a.transform.position.z / 3));
                if (walked.Count == 0 || walked.Last() != at) walked.Add(at);
            }
            // The walk goes by (3, 5) and (2, 5), around Bob rather than through him.
            Assert.Equal(new[] { new Vector2Int(3, 6), new Vector2Int(3, 5), new Vector2Int(2, 5), new Vector2Int(1, 5) }, walked);
            // Tile occupancy follows her to the end tile, and the path marks are cleared.
            Assert.Equal(a, GameManager.MapController.GetTileAt(new Vector2(1, 5)).playerAbove);
            Assert.Null(GameManager.MapController.GetTileAt(new Vector2(3, 6)).playerAbove);
            Assert.Equal(".....A....|......B...|...#....V.", Window(g, 1, 3, 0, 9));
        }

        [Fact]
        public void EachRangeTypeWithCoverAndPlayersCastingShadows()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            Place(g, "Alice", 3, 6);
            Place(g, "Bob", 1, 6);
            // Alice at (3, 6) and Bob at (1, 6), rows 0 to 7 and columns 1 to 11 of each range.
            // Fireball leaves (0, 6), behind Bob, unmarked, while Teleport marks it.
            var expected = new Dictionary<string, string>
            {
                { "Mage/Fireball", "....r.r....|...rrBrr...|..rrrrrrr..|.r#rrArV...|..rCrrrrr..|...r##rr...|....##r....|.....rC...." },
                { "Rogue/Teleport", "....rrr....|...rrBrr...|..rrrrrrr..|.r#rrArVrr.|..rCrrrrr..|...r##rr...|....##r....|.....rC...." },
                { "Warrior/Slash", "...........|.....B.....|...........|..#..A.V...|...C.......|....##.....|....##.....|......C...." },
                { "Rogue/Throw Knife", "...........|.....B.....|.....r.....|..#rrArV...|...C.r.....|....##.....|....##.....|......C...." },
                { "Rogue/Stab", "...........|.....B.....|....rrr....|..#.rArV...|...Crrr....|....##.....|....##.....|......C...." },
                { "Mage/Arcane Bomb", "..rrr.rrr..|..rrrBrrr..|..rrrrrrr..|..#rrArV...|..rCrrrrr..|..rr##rrr..|..rr##rrr..|......C...." },
            };
            foreach (var card in expected)
            {
                ((Card)Resources.Load("Cards/" + card.Key)).ShowRangeArea(a.currentTile.position);
                // Prefixing the card name makes a failed comparison say which card it was.
                Assert.Equal(card.Key + " " + card.Value, card.Key + " " + Window(g, 0, 7, 1, 11));
            }
        }

        [Fact]
        public void EachEffectTypeCoversItsArea()
        {
            var g = Start();
            Place(g, "Alice", 2, 6);
            // Areas centred on (4, 6) with Alice at (2, 6), rows 1 to 7 and columns 3 to 9. Heal
            // marks only the centre tile, and no area marks a wall.
            var expected = new Dictionary<string, string>
            {
                { "Mage/Arcane Bomb", ".......|...A...|#.aaaV.|.Caaaa.|..##a..|..##...|....C.." },
                { "Basic/Heal", ".......|...A...|#....V.|.C.a...|..##...|..##...|....C.." },
                { "Mage/Fireball", ".......|...A...|#..a.V.|.Caaa..|..##...|..##...|....C.." },
                { "Mage/Blizzard", ".......|...A...|#.aaaV.|.Caaa..|..##a..|..##...|....C.." },
            };
            foreach (var card in expected)
            {
                ((Card)Resources.Load("Cards/" + card.Key)).ShowAbilityArea(new Vector2Int(4, 6));
                Assert.Equal(card.Key + " " + card.Value, card.Key + " " + Window(g, 1, 7, 3, 9));
            }
        }

        [Fact]
        public void ConeTowardAPlayerIncludesItsTileInEachOfTheFourDirections()
        {
            var g = Start();
            PlayerController b = Game.Player("Bob");
            Place(g, "Alice", 2, 2);
            g.Run("key Q", "click " + Hand + "0/Card(Clone)"); // Demon Cut: cone of 2
            foreach (int[] d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
            {
                // Bob stands two tiles away in each direction, and the hovered tile is Alice's
                // neighbour toward him; his tile must be in the visited area.
                Place(g, "Bob", 2 + 2 * d[0], 2 + 2 * d[1]);
                g.Run("hover " + (2 + d[0]) + " " + (2 + d[1]));
                Assert.Contains(new Vector2Int(2 + 2 * d[0], 2 + 2 * d[1]), GameManager.MapController.abilityAreaVisited);
            }
            // Aiming at (2, 1) hits Bob, last placed at (2, 0), for 30.
            g.Run("tile 2 1", "wait 1");
            Assert.Equal(70, b.healthPoints);
        }

        [Fact]
        public void ShieldTakesDamageFirstAndHealingAndShieldStopAtOneHundred()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            // Shields of 90 and then 15 cap at 100, so the second grant shows + 10.
            g.Run("cmd Bob CmdShield 90 Alice", "cmd Bob CmdShield 15 Alice");
            Assert.Contains("Popup(Clone): + 10", g.Screen());
            Assert.Contains("Stats/Shield: 100", g.Screen());
            // 30 damage comes off the shield only: 100 to 70.
            g.Run("cmd Bob CmdDealDamage 30 Alice Bob");
            Assert.Equal(new[] { 70f, 100f }, new[] { a.shieldPoints, a.healthPoints });
            // 80 damage empties the 70 shield, and the other 10 reach health, 100 to 90.
            g.Run("cmd Bob CmdDealDamage 80 Alice Bob");
            Assert.Equal(new[] { 0f, 90f }, new[] { a.shieldPoints, a.healthPoints });
            // Healing 20 on 90 HP caps at 100, so only + 10 shows.
            g.Run("wait 1", "cmd Bob CmdHeal 20 Alice");
            Assert.Contains("Popup(Clone): + 10", g.Screen());
            Assert.Contains("Stats/HP: 100", g.Screen());
            Assert.Contains("Stats/Shield: 0", g.Screen());
        }

        [Fact]
        public void ThornmailSplitsDamageAndAnAttackerKilledByItPassesTheTurnOnce()
        {
            var g = Start(carol: true);
            PlayerController a = Game.Player("Alice"), b = Game.Player("Bob"), c = Game.Player("Carol");
            Place(g, "Alice", 2, 2);
            Place(g, "Bob", 2, 3);
            // Alice drops to 5 HP, and Bob gets three thornmail turns.
            g.Run("cmd Alice CmdDealDamage 95 Alice none", "cmd Bob CmdThornmail 3 Bob");
            // Slash's 20 is split. Bob takes 10 (100 to 90), and Alice takes 10 back (5 to -5),
            // which kills her.
            g.Run("key Q", "click " + Hand + "2/Card(Clone)", "tile 2 2", "wait 0.1");
            Assert.Equal(new[] { -5f, 90f }, new[] { a.healthPoints, b.healthPoints });
            // The turn passes once, to Bob, and not on to Carol.
            g.Run("wait 1.1");
            Assert.Equal((true, false), (b.inTurn, c.inTurn));
        }

        [Fact]
        public void DeathZoneClosesOneRingARoundUntilTheCentreAndItsDamageGrows()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            Place(g, "Alice", 0, 0);
            MapController map = GameManager.MapController;
            // The damage grows by 5 each round and stops at 30.
            int[] damage = { 15, 20, 25, 30, 30 };
            for (int round = 0; round < damage.Length; round++)
            {
                // Healing to full before each round makes the HP check show that round's damage
                // alone.
                g.Run("cmd Bob CmdHeal 100 Alice");
                Pass(g);
                Assert.Equal(100 - damage[round], a.healthPoints);
                // Ring r covers tiles at most r from the nearest edge and stops at 3. For example
                // (3, 5) is 3 from the edge and joins the zone on the fourth pass, while (4, 5) is
                // 4 away and never joins.
                int ring = System.Math.Min(round, 3);
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        Assert.Equal(System.Math.Min(System.Math.Min(i, j), System.Math.Min(11 - i, 11 - j)) <= ring, map.GetTileAt(new Vector2(i, j)).deathZone);
            }
        }

        [Fact]
        public void DrawRefillsFromTheGraveyardChangingNeedsApAndThePickerCounts()
        {
            // NORMAL gives Alice a deck and a hand of one Basic Fist.
            var g = Start(GameManager.GameMode.NORMAL);
            PlayerController a = Game.Player("Alice"), b = Game.Player("Bob");
            Place(g, "Alice", 2, 2);
            Place(g, "Bob", 2, 3);
            // Basic Fist does 10 to Bob, leaving the hand empty.
            Play(g, 0, 2, 3);
            Assert.Equal(90, b.healthPoints);
            Assert.Empty(HandNames(g));
            // Shuffling draws the Fist back from the graveyard, and afterwards Alice has no AP and
            // her turn has ended.
            g.Run(DeckBar + "DeckOptionsButton", DeckBar + "DeckOptions/ShuffleButton", "wait 0.1");
            Assert.Equal(new[] { "Basic Fist" }, HandNames(g));
            Assert.False(a.inTurn);
            // Changing a card with 0 AP shows No Mana, spends nothing and leaves the Change button
            // in place.
            g.Run("key Q", DeckBar + "DeckOptionsButton", DeckBar + "DeckOptions/DiscardButton", "click " + Hand + "0/Card(Clone)/Discard/discardButton");
            Assert.Contains("No Mana Text: No Mana", g.Screen());
            Assert.Contains("Stats/AP: 0/3", g.Screen());
            Assert.Contains("discardButton", g.Screen());
            // The picker is opened directly for the Warrior pool, and clicking a selected card
            // again deselects it.
            GameManager.UIController.ToggleCardPicker(PlayerController.Class.WARRIOR);
            CardDisplay[] offered = Ui("CardPicker/Content").GetComponentsInChildren<CardDisplay>();
            offered[1].OnPointerDown(null);
            offered[2].OnPointerDown(null);
            Assert.Contains("ADD CARDS (2)", g.Screen());
            offered[1].OnPointerDown(null);
            Assert.Contains("ADD CARDS (1)", g.Screen());
            string kept = offered[2].card.name;
            // Only the card still selected is added.
            g.Run("click Canvas/CardPicker/PickButton");
            Assert.Equal(new[] { "Basic Fist", kept }.OrderBy(n => n), DeckNames(a));
            // Reopening the picker resets the count to 0.
            GameManager.UIController.ToggleCardPicker(PlayerController.Class.WARRIOR);
            Assert.Contains("ADD CARDS (0)", g.Screen());
        }

        [Fact]
        public void FollowingCameraKeepsTheOffsetsOfMoveAndTeleport()
        {
            var g = Start();
            PlayerController a = Game.Player("Alice");
            CameraController cam = a.cam;
            // In FOLLOWING mode with Alice as the target, the camera must stay at her offset after
            // a placement and partway through a walk.
            cam.type = CameraController.CamType.FOLLOWING;
            cam.player = a.transform;
            Place(g, "Alice", 10, 10);
            Near(Offset(cam, a.transform), cam.transform.position);
            g.Run("key Space", "tile 10 8", "wait 0.3");
            Near(Offset(cam, a.transform), cam.transform.position);
        }
    }
}
