/*
 * Drives whole matches through Game's typed commands and checks the results on what `show` prints
 * or on the live objects. Match hosts as Alice (a Mage), joins each named Rogue, clicks a spawn
 * zone and Ready for the host and sends CmdPlayerReady for the others, then waits for the match to
 * begin. Lines, Line, Cell and InTurn read the printed screen. Map rows start on its second line
 * after a three-character prefix, and the row index is x and the column index y. The tests also
 * read static state such as GameManager.Instance, PlayerInfo and Scenes.Map directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Menu, hosting, joining, setup, turns and network helpers (JOBS.md 1-9, 22).</summary>
    public class MatchTests
    {
        /// <summary>
        /// Non-public instance members, used to invoke the engine callbacks OnTriggerEnter and
        /// OnCollisionEnter by reflection so a test can trigger them directly.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>Hosted as Alice (Mage), each "Name X Y" joins as a Rogue; all ready, the match starts.</summary>
        static Game Match(string zone, params string[] joiners)
        {
            // Hosted sets up the Mage host Alice in the default TEST mode with seed 1.
            var game = Game.Hosted();
            // Each joiner spec is "Name X Y"; Split(' ')[0] keeps only the name, so "Bob 9 9"
            // joins a Rogue called Bob.
            foreach (string j in joiners) game.Run("join Rogue " + j.Split(' ')[0]);
            // The short wait lets the joined players spawn before the host picks the zone button
            // and presses Ready.
            game.Run("wait 0.1", "click Canvas/SpawnCanvas/BG/" + zone, "click Canvas/SpawnCanvas/ReadyButton");
            // Everything after the first space becomes CmdPlayerReady's arguments, so "Bob 9 9"
            // sends "cmd Bob CmdPlayerReady 9 9", the tile Bob appears on (Job7 finds 'B' at the
            // tile it passes).
            foreach (string j in joiners) game.Run("cmd " + j.Split(' ')[0] + " CmdPlayerReady " + j.Substring(j.IndexOf(' ') + 1));
            // Half a second lets the ready states settle, so the match has started (spawn canvas
            // gone, Alice in turn) when callers look.
            return game.Run("wait 0.5");
        }

        /// <summary>
        /// Trimming '\r' keeps prefix and equality checks working with either LF or CRLF line ends.
        /// </summary>
        static string[] Lines(Game game) { return game.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); }

        /// <summary>
        /// Returns null when no line starts with the prefix; callers such as InTurn then fail with
        /// a null reference rather than a clear assertion.
        /// </summary>
        static string Line(Game game, string start) { return Lines(game).FirstOrDefault(l => l.StartsWith(start)); }

        /// <summary>The map cell that `show` prints for tile (x, y).</summary>
        static char Cell(Game game, Vector2 p) { return Lines(game)[1 + (int)p.x][3 + (int)p.y]; }

        /// <summary>
        /// Truncates to ints, so a position of (6, 7) becomes the command "tile 6 7".
        /// </summary>
        static string Tile(Vector2 p) { return "tile " + (int)p.x + " " + (int)p.y; }

        /// <summary>
        /// The trailing space keeps a short name from matching a longer one: "player Ali " does not
        /// match a line starting "player Alice (".
        /// </summary>
        static bool InTurn(Game game, string name) { return Line(game, "player " + name + " ").Contains(" in turn"); }

        [Fact]
        public void Job1_HoverAndPressLightTheCharacters()
        {
            // Entering sends no exit event, so Rogue's hover lights stay on after the pointer
            // moves to Mage; the Warrior click below is what clears them.
            var game = new Game().Run("enter Canvas/Characters/Rogue", "enter Canvas/Characters/Mage");
            string screen = game.Screen();
            Assert.Contains("Canvas/Characters/Rogue/HoverLights: hover", screen);
            Assert.DoesNotContain("Canvas/Characters/Mage/HoverLights", screen); // Mage starts selected
            Assert.Contains("Canvas/Characters/Mage/SelectLights: selected", screen);

            // Clicking selects Warrior and removes both Mage's selection lights and the lingering
            // Rogue hover.
            screen = game.Run("click Canvas/Characters/Warrior").Screen();
            Assert.Contains("Canvas/Characters/Warrior/SelectLights: selected", screen);
            Assert.DoesNotContain("Mage/SelectLights", screen);
            Assert.DoesNotContain("Rogue/HoverLights", screen);
            // Index 2 is Warrior, the third entry in the Mage, Rogue, Warrior order that the class
            // grid prints in a later test.
            Assert.Equal(2, PlayerInfo.selectedCharacterIndex);
        }

        [Fact]
        public void Job2_PlayTakesTheTypedNameToTheLobby()
        {
            // Play copies the typed text into the static PlayerInfo.playerName and replaces the
            // MainMenu object with the LobbyManager.
            var game = new Game().Run("type Canvas/PlayerName Zoe", "click Canvas/Play");
            Assert.Equal("Zoe", PlayerInfo.playerName);
            Assert.NotNull(GameObject.Find("LobbyManager"));
            Assert.Null(GameObject.Find("MainMenu"));
        }

        [Fact]
        public void Job3_CloseAndExitButtonsEndTheProgram()
        {
            // Commands records the quit request in a flag, so the test can check it without the
            // process ending.
            var menu = new Game().Run("click Canvas/CloseButton");
            Assert.True(menu.Commands.Quit);

            var game = Match("ICE", "Bob 9 9");
            // CmdDealDamage takes amount, target and attacker ("100 Alice Bob" gives "Killed By
            // Bob" in the play tests), so Bob dies with the kill credited to Alice. That leaves
            // her the last player, and the wait lets the end-of-match screen appear.
            game.Run("cmd Bob CmdDealDamage 100 Bob Alice", "wait 1.5");
            // Ending the match alone does not quit; only the Exit button does.
            Assert.False(game.Commands.Quit);
            game.Run("click Canvas/EndMatch/ExitButton");
            Assert.True(game.Commands.Quit);
        }

        [Fact]
        public void Job4_HostSpawnsTheMenuClassNamedAsTyped()
        {
            var game = Game.Hosted("Warrior", "Alice");
            string screen = game.Screen();
            Assert.NotNull(GameObject.Find("GameManager"));
            // Exactly one "player " line: hosting spawns only the host's own player.
            Assert.Single(Lines(game), l => l.StartsWith("player "));
            Assert.Contains("player Alice (WARRIOR) at", screen);
            // The local player's line ends with "(you)".
            Assert.EndsWith("(you)", Line(game, "player Alice"));
            Assert.IsType<WarriorController>(GameManager.Instance.localPlayer);
        }

        [Fact]
        public void Job5_AJoiningMachineGetsANamedRemotePlayer()
        {
            // The join command connects another machine that plays a Rogue called Bob.
            var game = Game.Hosted().Run("join Rogue Bob", "wait 0.1");
            string bob = Line(game, "player Bob ");
            Assert.StartsWith("player Bob (ROGUE) at", bob);
            Assert.DoesNotContain("(you)", bob);
            // The players list keeps join order, with the host first.
            Assert.Equal(new[] { "Alice", "Bob" }, GameManager.Instance.players.Select(p => p.playerName));
            // The spawned GameObject is renamed to the player's name.
            Assert.Equal("Bob", Game.Player("Bob").name);
        }

        [Fact]
        public void Job6_MapChestsAndCoversAreSetUp()
        {
            var game = Game.Hosted();
            string[] lines = Lines(game);
            for (int i = 0; i < Scenes.Map.Length; i++) Assert.Equal(Scenes.Map[i], lines[1 + i].Substring(3));

            MapController map = GameManager.MapController;
            // Tiles are named "(x)(y)", indexed map[x][y], and each stores its own grid position.
            Assert.Equal("(3)(7)", map.map[3][7].name);
            Assert.Equal(new Vector2Int(11, 2), map.map[11][2].position);
            // Each chest's four orthogonal neighbours point back to it through nearChest, but the
            // diagonal one does not; the indexing assumes no chest lies on the map edge.
            foreach (Tile tile in map.chestTiles)
            {
                Chest chest = tile.obstacleAbove.GetComponent<Chest>();
                Vector2Int p = tile.position;
                foreach (var n in new[] { new Vector2Int(p.x - 1, p.y), new Vector2Int(p.x + 1, p.y), new Vector2Int(p.x, p.y - 1), new Vector2Int(p.x, p.y + 1) })
                    Assert.Same(chest, map.map[n.x][n.y].nearChest);
                Assert.Null(map.map[p.x + 1][p.y + 1].nearChest);
            }
            // Every cover tile carries an obstacle tagged "Cover".
            Assert.All(map.coverTiles, t => Assert.Equal("Cover", t.obstacleAbove.tag));

            foreach (var pool in new[] { PlayerController.Class.MAGE, PlayerController.Class.ROGUE, PlayerController.Class.WARRIOR })
            {
                // Builds the resource folder from the enum name, e.g. MAGE gives "M" + "age" =
                // "Cards/Mage".
                string folder = "Cards/" + pool.ToString()[0] + pool.ToString().Substring(1).ToLower();
                var allowed = Resources.LoadAll<Card>(folder).Concat(Resources.LoadAll<Card>("Cards/Basic")).Select(c => c.name).ToList();
                // Forty draws per class must all come from that class's folder or Cards/Basic, and
                // at least one from the class folder, so a generator that returns only basic cards
                // fails.
                var drawn = Enumerable.Range(0, 40).Select(_ => GameManager.Instance.GenerateCard(pool).name).ToList();
                Assert.All(drawn, n => Assert.Contains(n, allowed));
                Assert.Contains(drawn, n => Resources.LoadAll<Card>(folder).Any(c => c.name == n));
            }
        }

        [Fact]
        public void Job7_ReadyInAZoneStartsTheMatch()
        {
            var game = Match("SWAMP", "Bob 2 2");
            Vector2 alice = Game.Player("Alice").currentMapPos;
            string screen = game.Screen();
            Assert.DoesNotContain("SpawnCanvas", screen);
            // Alice chose SWAMP, which puts her in the quadrant with x and y from 6 to 11.
            Assert.InRange(alice.x, 6, 11);
            Assert.InRange(alice.y, 6, 11);
            Assert.Equal('A', Cell(game, alice));
            // Bob's ready arguments "2 2" are the tile he stands on, printed as 'B'.
            Assert.Equal('B', Cell(game, new Vector2(2, 2)));
            // Turn-list labels are clones in join order; the screen marks the second one with
            // "#2".
            Assert.Contains("Canvas/Turns/PlayersNames/Name(Clone): Alice", screen);
            Assert.Contains("Canvas/Turns/PlayersNames/Name(Clone)#2: Bob", screen);
            // The host, first in the list, takes the first turn.
            Assert.True(InTurn(game, "Alice"));
            Assert.False(InTurn(game, "Bob"));
            // After 1.5 s the match clock must have moved off 00:00.
            game.Run("wait 1.5");
            Assert.NotEqual("Canvas/MatchTime/TimerText: 00:00", Line(game, "Canvas/MatchTime/TimerText"));
        }

        [Fact]
        public void Job8_ATurnStartRefreshesApTimeHandAndLabels()
        {
            var game = Match("ICE", "Bob 9 9");
            PlayerController alice = Game.Player("Alice"), bob = Game.Player("Bob");
            // Q raises the hand, and slot 1 (Thornmail in the TEST hand) is played on Alice's own
            // tile. That leaves 1 of 3 AP and an empty slot until her next turn.
            game.Run("key Q", "click Canvas/PlayerHUD/Hand/Slot1/Card(Clone)", Tile(alice.currentMapPos), "wait 1");
            Assert.Equal("Canvas/PlayerHUD/Stats/AP: 1/3", Line(game, "Canvas/PlayerHUD/Stats/AP:"));
            Assert.Null(Line(game, "Canvas/PlayerHUD/Hand/Slot1/"));

            // During Bob's turn the End Turn button shows as disabled.
            game.Run("click Canvas/PlayerHUD/EndTurnButton", "wait 1.5");
            Assert.Contains("End Turn (disabled)", Line(game, "[Canvas/PlayerHUD/EndTurnButton]"));
            // Bob's EndTurn starts Alice's next turn. AP refills to 3, the turn timer restarts and
            // reads 59 after the wait, and Teleport fills slot 1.
            game.Run("cmd Bob EndTurn", "wait 1.5");
            string screen = game.Screen();
            Assert.True(InTurn(game, "Alice"));
            Assert.Contains("Canvas/PlayerHUD/Stats/AP: 3/3", screen);
            Assert.Contains("Canvas/PlayerHUD/TurnTimer/Time: 59", screen);
            Assert.Contains("Canvas/PlayerHUD/Hand/Slot1/Card(Clone)/Name: Teleport", screen);
            Assert.Contains("Canvas/TurnNotifier: TURN STARTED", screen);
            // With carriage returns removed, the line must end right after "End Turn", without the
            // "(disabled)" suffix.
            Assert.Contains("[Canvas/PlayerHUD/EndTurnButton] End Turn\n", screen.Replace("\r", ""));
            // The player in turn gets a green name label and list entry; the others stay black
            // over their heads and white in the list.
            Assert.Equal(Color.green, alice.nameLabel.color);
            Assert.Equal(Color.black, bob.nameLabel.color);
            var names = GameManager.UIController.uiTurns.playersNames;
            Assert.Equal(Color.green, names.Single(t => t.text == "Alice").color);
            Assert.Equal(Color.white, names.Single(t => t.text == "Bob").color);
        }

        [Fact]
        public void Job9_ButtonApAndTimeEndTheTurn()
        {
            var game = Match("ICE", "Bob 9 9");
            Vector2 alice = Game.Player("Alice").currentMapPos;
            game.Run("click Canvas/PlayerHUD/EndTurnButton", "wait 1.5");
            Assert.True(InTurn(game, "Bob"));
            Assert.False(InTurn(game, "Alice"));

            game.Run("cmd Bob EndTurn", "wait 1.5");
            Assert.True(InTurn(game, "Alice"));
            // Aims at the first orthogonal neighbour of Alice that lies inside the 12×12 map and
            // is walkable ('.').
            Vector2 next = new[] { new Vector2(alice.x + 1, alice.y), new Vector2(alice.x - 1, alice.y), new Vector2(alice.x, alice.y + 1), new Vector2(alice.x, alice.y - 1) }
                .First(p => p.x >= 0 && p.y >= 0 && p.x < 12 && p.y < 12 && Scenes.Map[(int)p.x][(int)p.y] == '.');
            // Slot 0 holds Demon Cut; the 3 s wait covers its ability and the automatic turn
            // change.
            game.Run("key Q", "click Canvas/PlayerHUD/Hand/Slot0/Card(Clone)", Tile(next), "wait 3");
            Assert.True(InTurn(game, "Bob")); // Demon Cut took all 3 AP

            game.Run("cmd Bob EndTurn", "wait 1.5");
            Assert.True(InTurn(game, "Alice"));
            game.Run("wait 61");
            Assert.True(InTurn(game, "Bob")); // Alice's 60 s ran out
            // By now roughly 0.5 + 1.5 + 1.5 + 3 + 1.5 + 61 = 69 s have passed, so the match clock
            // shows 01:xx.
            Assert.Matches(@"^Canvas/MatchTime/TimerText: 01:\d\d$", Line(game, "Canvas/MatchTime/TimerText"));
        }

        [Fact]
        public void Job22_DropsBulletsAndEventsBehave()
        {
            var game = Game.Hosted();
            PlayerController alice = Game.Player("Alice");
            // DropLoot leaves a Drop object in the scene.
            alice.DropLoot();
            Drop drop = Object.FindObjectOfType<Drop>();
            Assert.NotNull(drop);
            MethodInfo touch = typeof(Drop).GetMethod("OnTriggerEnter", Hidden);
            // A tile's collider entering the trigger leaves the drop in place; only Alice's
            // collider removes it.
            touch.Invoke(drop, new object[] { GameManager.MapController.map[0][0].GetComponent<Collider>() });
            game.Run("wait 0.1");
            // UnityEngine.Object converts to false once destroyed, which these assertions rely on.
            Assert.True(drop);
            touch.Invoke(drop, new object[] { alice.GetComponent<Collider>() });
            game.Run("wait 0.1");
            Assert.False(drop);

            NetworkSpaceshipBullet Shoot()
            {
                // Each bullet needs a Rigidbody to receive its velocity and is aimed along +z.
                var go = new GameObject("Bullet");
                go.AddComponent<Rigidbody>();
                var b = go.AddComponent<NetworkSpaceshipBullet>();
                b.originalDirection = new Vector3(0, 0, 1);
                return b;
            }
            NetworkSpaceshipBullet flying = Shoot(), hitting = Shoot();
            game.Run("wait 0.1");
            // One frame later the bullet flies at speed 200 along its original direction and faces
            // that way.
            Assert.Equal(200f, flying.GetComponent<Rigidbody>().velocity.z);
            Assert.Equal(new Vector3(0, 0, 1), flying.transform.forward);
            // Calling the collision callback destroys only the bullet it is called on.
            typeof(NetworkSpaceshipBullet).GetMethod("OnCollisionEnter", Hidden).Invoke(hitting, null);
            game.Run("wait 0.1");
            Assert.False(hitting);
            Assert.True(flying);
            // The untouched bullet disappears within a further 3 s.
            game.Run("wait 3");
            Assert.False(flying);

            var heard = new List<string>();
            EventManager events = GameManager.EventManager;
            events.OnTurnStart += () => heard.Add("start");
            events.OnTurnEnd += () => heard.Add("end");
            events.OnMatchEnd += () => heard.Add("match");
            // EndTurn raises OnTurnEnd, the manager's onTurnEnd handler goes on to raise
            // OnTurnStart, and EndMatch raises OnMatchEnd, each exactly once and in that order.
            events.EndTurn();
            GameManager.Instance.onTurnEnd();
            events.EndMatch();
            Assert.Equal(new[] { "end", "start", "match" }, heard);
        }

        [Fact]
        public void ClassMessagesAndStringArraysSurviveTheWire()
        {
            // Round-trips one message and two string arrays through the network writer and reader
            // in write order.
            var writer = new NetworkWriter();
            new CustomNetworkManager.MsgTypes.PlayerPrefabMsg { controllerId = 7, prefabIndex = -2 }.Serialize(writer);
            // An empty string and non-ASCII letters must come back unchanged.
            Unity.GeneratedNetworkCode._WriteArrayString_None(writer, new[] { "Alice", "", "Ünïcode" });
            // A null array is written and reads back as an empty array, not null.
            Unity.GeneratedNetworkCode._WriteArrayString_None(writer, null);
            // A trailing sentinel shows that each earlier read consumed exactly its own bytes.
            writer.Write("end");

            var reader = new NetworkReader(writer.ToArray());
            var msg = new CustomNetworkManager.MsgTypes.PlayerPrefabMsg();
            msg.Deserialize(reader);
            Assert.Equal(7, msg.controllerId);
            Assert.Equal(-2, msg.prefabIndex);
            Assert.Equal(new[] { "Alice", "", "Ünïcode" }, Unity.GeneratedNetworkCode._ReadArrayString_None(reader));
            Assert.Empty(Unity.GeneratedNetworkCode._ReadArrayString_None(reader));
            Assert.Equal("end", reader.ReadString());
        }

        [Fact]
        public void AClassIndexOutOfRangeSpawnsNothing()
        {
            // Paladin is not one of the three classes, so no player spawns and a message is logged
            // instead.
            var game = Game.Hosted().Run("join Paladin Eve", "wait 0.1");
            Assert.Contains("no player spawned for Paladin", game.Output.ToString());

            // A raw accepted connection sends prefab indexes 3 and 5, both beyond the three
            // classes 0 to 2.
            NetworkConnection conn = NetworkServer.Accept();
            foreach (short index in new short[] { 3, 5 })
                conn.SendToServer(CustomNetworkManager.MsgTypes.playerPrefabSelect,
                    new CustomNetworkManager.MsgTypes.PlayerPrefabMsg { prefabIndex = index });
            game.Run("wait 0.1");
            // No active object may belong to that connection, and only the host's player line
            // remains.
            Assert.DoesNotContain(Engine.AllActive(), g => g.GetComponent<NetworkIdentity>()?.connectionToClient == conn);
            Assert.Single(Lines(game), l => l.StartsWith("player "));
        }

        [Fact]
        public void AnEmptyNameHostsAsPlayer1()
        {
            // An empty typed name falls back to "Player 1".
            var game = new Game().Run("mode TEST", "type Canvas/PlayerName", "click Canvas/Play", "host", "wait 0.1");
            Assert.StartsWith("player Player 1 (MAGE) at", Line(game, "player "));
        }

        [Fact]
        public void TheMenuClassIsTheGridsStartAndTheGridCanChangeIt()
        {
            // In TEST mode the lobby prints a class grid whose bracketed entry starts at the
            // menu's choice.
            var game = new Game().Run("mode TEST", "click Canvas/Characters/Warrior", "click Canvas/Play");
            Assert.Contains("gui: Mage Rogue [Warrior]", game.Screen());
            // A grid choice overrides the menu's class for the host's spawn, and the grid is gone
            // once hosting starts.
            game.Run("gui Rogue");
            Assert.Contains("gui: Mage [Rogue] Warrior", game.Screen());
            game.Run("host", "wait 0.1");
            Assert.StartsWith("player Player 1 (ROGUE) at", Line(game, "player "));
            Assert.DoesNotContain("gui:", game.Screen());
        }

        [Fact]
        public void SpawnTilesAreFreeWalkableAndInsideTheZone()
        {
            // Bob and Carl claim spawn tiles (1, 1) and (7, 10), in zones 0 and 3.
            var game = Game.Hosted().Run("join Rogue Bob", "join Rogue Carl", "wait 0.1", "cmd Bob CmdPlayerReady 1 1", "cmd Carl CmdPlayerReady 7 10");
            var taken = GameManager.Instance.players.Select(p => p.currentMapPos).ToList(); // not on their tiles yet
            Assert.Contains(new Vector2(1, 1), taken);
            var free = new List<Vector2>[4];
            for (int zone = 0; zone < 4; zone++)
            {
                // Zone z is the 6×6 quadrant at x0 = z / 2 * 6, y0 = z % 2 * 6: zone 0 at (0, 0),
                // 1 at (0, 6), 2 at (6, 0), 3 at (6, 6).
                int x0 = zone / 2 * 6, y0 = zone % 2 * 6;
                free[zone] = new List<Vector2>();
                for (int x = x0; x < x0 + 6; x++)
                    for (int y = y0; y < y0 + 6; y++)
                        if (Scenes.Map[x][y] == '.' && !taken.Contains(new Vector2(x, y))) free[zone].Add(new Vector2(x, y));
                // 400 random picks per zone, gathered in a set, must hit exactly the walkable
                // tiles not already claimed, no more and no fewer.
                var drawn = new HashSet<Vector2>(Enumerable.Range(0, 400).Select(_ => GameManager.MapController.GetSpawnPos((MapController.SpawnZone)zone)));
                // Sorting by x * 100 + y orders by x then y, the same order the nested loops build
                // the expected list.
                Assert.Equal(free[zone], drawn.OrderBy(v => v.x * 100 + v.y));
            }
            // Readying without a zone click places Alice in zone 0.
            game.Run("click Canvas/SpawnCanvas/ReadyButton", "wait 0.5");
            Assert.Contains(Game.Player("Alice").currentMapPos, free[0]);
        }

        [Fact]
        public void TurnsWrapRoundAndPassOverTheFirstPlayerDyingInItsTurn()
        {
            var game = Match("ICE", "Bob 9 9", "Carl 9 2");
            Assert.Equal(new[] { "Alice", "Bob", "Carl" }, GameManager.Instance.players.Select(p => p.playerName));
            game.Run("click Canvas/PlayerHUD/EndTurnButton", "wait 1.5");
            Assert.True(InTurn(game, "Bob"));
            game.Run("cmd Bob EndTurn", "wait 1.5");
            Assert.True(InTurn(game, "Carl"));
            game.Run("cmd Carl EndTurn", "wait 1.5");
            // Turns wrap from the last player back to the first.
            Assert.True(InTurn(game, "Alice"));
            Assert.False(InTurn(game, "Carl"));

            // Carl kills Alice during her own turn. She leaves the players list, and the turn goes
            // to Bob, next in order, rather than skipping to Carl.
            game.Run("cmd Carl CmdDealDamage 100 Alice Carl", "wait 1.5");
            Assert.Equal(new[] { "Bob", "Carl" }, GameManager.Instance.players.Select(p => p.playerName));
            Assert.True(InTurn(game, "Bob"));
            Assert.False(InTurn(game, "Carl"));
        }

        [Fact]
        public void TheHudIsWiredOnceTheLocalPlayerExists()
        {
            // Readying with nobody joined still starts a match for Alice alone.
            var game = Game.Hosted().Run("click Canvas/SpawnCanvas/ReadyButton", "wait 1.5");
            string screen = game.Screen();
            Assert.Contains("Canvas/Turns/PlayersNames/Name(Clone): Alice", screen);
            Assert.Contains("Canvas/MatchTime/TimerText: 00:01", screen);
            // Shuffling costs AP, taking it from 3 to 1.
            game.Run("key Q", "click Canvas/PlayerHUD/DeckBar/DeckOptionsButton", "click Canvas/PlayerHUD/DeckBar/DeckOptions/ShuffleButton");
            Assert.Equal("Canvas/PlayerHUD/Stats/AP: 1/3", Line(game, "Canvas/PlayerHUD/Stats/AP:"));
            game.Run("click Canvas/PlayerHUD/EndTurnButton", "wait 0.1");
            Assert.Equal("Canvas/TurnNotifier: TURN ENDED", Line(game, "Canvas/TurnNotifier"));
        }

        [Fact]
        public void ProGridsAxesAreSingleBits()
        {
            // NegY and NegZ are the flag bits 16 and 32 and share no bit with Y.
            Assert.Equal(16, (int)ProGrids.Axis.NegY);
            Assert.Equal(32, (int)ProGrids.Axis.NegZ);
            Assert.Equal(0, (int)(ProGrids.Axis.NegY & ProGrids.Axis.Y));
            int[] bits = Enum.GetValues(typeof(ProGrids.Axis)).Cast<int>().Where(v => v != 0).ToArray();
            // Each nonzero value is a power of two, since v & (v - 1) clears the lowest set bit.
            Assert.All(bits, v => Assert.Equal(0, v & (v - 1)));
            // The sum equals the bitwise OR only when no two values share a bit, so duplicate
            // values fail.
            Assert.Equal(bits.Sum(), bits.Aggregate(0, (a, v) => a | v));
        }
    }
}
