/*
 * Drives the game from typed text, one command per line. Each line is split into words and becomes
 * a UI pointer event, a mouse or key state, a simulated network join or a reflected player call.
 * After that, one engine frame is stepped so the game reacts. Objects are addressed by
 * slash-separated paths from a root object, and NAME#N picks the Nth child of that name. Show
 * prints paths in the same form, so its listing can be fed back to click or type. Input state
 * lives in Engine's static fields, which the Input stub reads. The constructor resets Engine and
 * loads the first scene, so it must run before any Run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Prototype.NetworkLobby;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Turns typed lines into input for one frame each, and prints the screen.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Receives the unknown-command and not-found messages and the whole Show listing.
        /// </summary>
        readonly TextWriter output;

        /// <summary>Starts the player afresh at the main menu.</summary>
        public Commands(TextWriter output)
        {
            this.output = output;
            // Reset comes first so nothing from an earlier run is left. Register then fills
            // Engine.scenes with the builders that LoadScene is asked for by name.
            Engine.Reset();
            Scenes.Register();
            Engine.LoadScene("MainMenuScene");
        }

        /// <summary>
        /// Set by the quit command or by the stub's Application.Quit. Program stops reading lines
        /// once it is true.
        /// </summary>
        public bool Quit { get { return Engine.quitRequested; } }

        public void Run(string line)
        {
            // Runs of spaces collapse, so "tile  3   4" gives the words tile, 3 and 4.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and steps no frame.
            if (words.Length == 0) return;
            // Everything after the command word, rejoined with single spaces. Paths and names
            // given this way can hold spaces only as single ones.
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                // Only click passes press as true, so only it also fires a Button's onClick after
                // the pointer-down handlers.
                case "click": Pointer(rest, h => (h as IPointerDownHandler)?.OnPointerDown(Event()), true); break;
                case "enter": Pointer(rest, h => (h as IPointerEnterHandler)?.OnPointerEnter(Event()), false); break;
                case "exit": Pointer(rest, h => (h as IPointerExitHandler)?.OnPointerExit(Event()), false); break;
                case "type":
                    // Only words[1] is taken as the path, so unlike click, a path here cannot
                    // contain spaces. The rest of the line becomes the text.
                    GameObject field = Find(words[1]);
                    // Sets the text directly, without any per-key events.
                    if (field != null) field.GetComponent<InputField>().text = string.Join(" ", words.Skip(2));
                    break;
                // Only stored here. The frame stepped at the end of Run is where it can take
                // effect.
                case "gui": Engine.guiClick = rest; break;
                // Parsing ignores case, so "key escape" gives KeyCode.Escape. An unknown name
                // makes Enum.Parse throw.
                case "key": Engine.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                case "rclick": Engine.mouseDown[1] = true; break;
                case "tile":
                case "hover":
                    // Aims at the centre of a 3-unit tile. "tile 2 5" puts the mouse at (7.5,
                    // 16.5). The stub camera reads that as world x 7.5, z 16.5 and casts straight
                    // down there, which is the centre of the tile in row 2, column 5 as Scenes
                    // lays them out.
                    Engine.mousePosition = new Vector3(3 * Number(words[1]) + 1.5f, 3 * Number(words[2]) + 1.5f, 0);
                    // tile also holds the left button down for this command's frame, while hover
                    // only moves the mouse.
                    Engine.mouseDown[0] = words[0] == "tile";
                    break;
                case "wait":
                    // Steps round(seconds / deltaTime) frames in all, counting the one stepped
                    // after the switch. At 1/60 s, "wait 0.5" gives 30, so this loop runs 29
                    // times.
                    for (int i = 1; i < Math.Round(Number(words[1]) / Time.deltaTime); i++) Engine.Step();
                    break;
                // s_Singleton is set when a LobbyManager awakes, so this needs the lobby scene to
                // have been built.
                case "host": LobbyManager.s_Singleton.StartHost(); break;
                // The first word after join is the class, and all remaining words form the player
                // name, which may contain single spaces.
                case "join": Join(words[1], rest.Substring(words[1].Length).Trim()); break;
                case "cmd": Cmd(words[1], words[2], words.Skip(3).ToArray()); break;
                // mode, seed, show, quit and unknown words return without stepping a frame. The
                // mode is read only when GameScene is built, so it must be set before that scene
                // loads.
                case "mode": Scenes.mode = (GameManager.GameMode)Enum.Parse(typeof(GameManager.GameMode), rest, true); return;
                // The parsed float is truncated, so "seed 7.9" seeds 7.
                case "seed": UnityEngine.Random.InitState((int)Number(rest)); return;
                case "show": Show(); return;
                case "quit": Engine.quitRequested = true; return;
                default: output.WriteLine("unknown command: " + words[0]); return;
            }
            // Each input-producing command is followed by exactly one frame.
            Engine.Step();
        }

        /// <summary>
        /// Invariant culture, so the decimal separator is always '.', whatever the machine's
        /// locale.
        /// </summary>
        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>
        /// A fresh event is made for each handler call, tied to whatever EventSystem is current.
        /// </summary>
        static PointerEventData Event() { return new PointerEventData(EventSystem.current); }

        /// <summary>An active object by its path from a root object; NAME#N is the Nth child of that name.</summary>
        GameObject Find(string path)
        {
            // "Map/Row3/Tile#5" starts at a root named Map, takes its first child Row3, then the
            // fifth child named Tile.
            string[] parts = path.Split('/');
            // Every active root with the first name is tried in turn, until one resolves to an
            // object that is active in the hierarchy.
            foreach (GameObject root in Engine.AllActive().Where(g => g.transform.parent == null && g.name == parts[0]))
            {
                Transform t = root.transform;
                foreach (string[] part in parts.Skip(1).Select(p => p.Split('#')))
                    t = t == null ? null : Named(t, part[0]).Skip(part.Length > 1 ? int.Parse(part[1]) - 1 : 0).FirstOrDefault();
                // The target can be inactive through a parent even when its root is active; the
                // next root is then tried.
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            output.WriteLine("no active object at " + path);
            return null;
        }

        void Pointer(string path, Action<MonoBehaviour> handle, bool press)
        {
            GameObject target = Find(path);
            if (target == null) return;
            // Marks the pointer as over UI for the engine before any handler runs.
            Engine.pointerOverUI = true;
            // Every MonoBehaviour on the target is offered the event. Those that don't implement
            // the handler's interface are passed over by the ?. in the lambda.
            foreach (MonoBehaviour handler in target.GetComponents<MonoBehaviour>()) handle(handler);
            Button button = target.GetComponent<Button>();
            // A disabled button still gets the pointer events, but not its click.
            if (press && button != null && button.interactable) button.onClick.Invoke();
        }

        /// <summary>Another machine joins: it answers the server's class request and gets its player.</summary>
        void Join(string className, string playerName)
        {
            // Plays the client's side of a join. The server accepts a new connection, and
            // OnServerAddPlayer sends that connection a class request. The last message it
            // received is read back, its prefabIndex is set, and it is returned to the server as
            // the client's answer.
            var manager = LobbyManager.s_Singleton;
            NetworkConnection conn = NetworkServer.Accept();
            manager.OnServerAddPlayer(conn, 0);
            var request = conn.received.Last();
            var msg = new NetworkMessage { conn = conn, reader = new NetworkReader(request.Item2) }
                .ReadMessage<CustomNetworkManager.MsgTypes.PlayerPrefabMsg>();
            // The index is the class's position in playerNames; a name not in the list gives -1.
            msg.prefabIndex = (short)Array.IndexOf(manager.playerNames, className);
            conn.SendToServer(request.Item1, msg);
            // The player is matched by the connection its NetworkIdentity belongs to. If none has
            // spawned by now, no name is set.
            PlayerController player = Players()
                .FirstOrDefault(p => p.GetComponent<NetworkIdentity>().connectionToClient == conn);
            if (player == null) output.WriteLine("no player spawned for " + className);
            else player.CmdChangeName(playerName);
        }

        /// <summary>Another machine's call on its player object, with the arguments typed.</summary>
        void Cmd(string playerName, string method, string[] args)
        {
            // Picks the first player with that name, so of players with the same name only the
            // first can be reached.
            PlayerController player = Players().FirstOrDefault(p => p.playerName == playerName);
            // Non-public methods are included. If the name has overloads, GetMethod throws
            // AmbiguousMatchException.
            MethodInfo m = player == null ? null : typeof(PlayerController).GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) { output.WriteLine("no player " + playerName + " with " + method); return; }
            var values = new List<object>();
            int k = 0;
            // Words are consumed left to right per parameter. For a (Vector2, int) method, the
            // words "3 4 7" give (3, 4) and 7. A NetworkIdentity takes a player name and becomes
            // null when none matches. Enums parse ignoring case, and all other types go through
            // Convert.ChangeType.
            foreach (ParameterInfo p in m.GetParameters())
            {
                Type t = p.ParameterType;
                if (t == typeof(Vector2)) values.Add(new Vector2(Number(args[k++]), Number(args[k++])));
                else if (t == typeof(NetworkIdentity)) { string n = args[k++]; values.Add(Players().FirstOrDefault(q => q.playerName == n)?.GetComponent<NetworkIdentity>()); }
                else if (t.IsEnum) values.Add(Enum.Parse(t, args[k++], true));
                else values.Add(Convert.ChangeType(args[k++], t, CultureInfo.InvariantCulture));
            }
            // An exception thrown inside the called method is logged by its inner exception and
            // the host loop goes on. Errors from Invoke itself, such as a wrong argument count,
            // still propagate.
            try { m.Invoke(player, values.ToArray()); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>
        /// All PlayerController components on active objects, in the order AllActive gives them.
        /// </summary>
        static IEnumerable<PlayerController> Players()
        {
            return Engine.AllActive().SelectMany(g => g.GetComponents<PlayerController>());
        }

        /// <summary>Prints the map, the players, then each active text and button.</summary>
        public void Show()
        {
            // The map part is printed only when GameManager exists and its MapController holds a
            // map.
            MapController map = GameObject.Find("GameManager")?.GetComponent<MapController>();
            if (map != null && map.map != null)
            {
                // The header shows the column index mod 10, so on the 12-wide map, columns 10 and
                // 11 read 0 and 1.
                output.WriteLine("   " + string.Concat(Enumerable.Range(0, map.map[0].Length).Select(j => (j % 10).ToString())));
                for (int i = 0; i < map.map.Length; i++)
                    output.WriteLine(i.ToString().PadLeft(2) + " " + string.Concat(map.map[i].Select(Cell)));
                output.WriteLine("   P player (initial)  C chest  V cover  # blocked  ~ death zone");
                output.WriteLine("   g move  y hover  b path  r range  a effect");
                foreach (PlayerController p in Players())
                    output.WriteLine("player " + p.playerName + " (" + p.playerClass + ") at " + p.currentMapPos + " HP " + p.healthPoints
                        + " shield " + p.shieldPoints + (p.inTurn ? " in turn" : "") + (p.isLocalPlayer ? " (you)" : ""));
            }
            if (Camera.main != null)
                output.WriteLine("camera at " + Camera.main.transform.position + " looking " + Camera.main.transform.forward);
            foreach (string grid in Engine.guiDrawn) output.WriteLine("gui: " + grid);
            // Each active object prints at most one line. Precedence goes to a button with its
            // label, then an input field, then a non-empty TextMesh, then a visible, non-empty
            // Text.
            foreach (GameObject go in Engine.AllActive())
            {
                string path = Path(go.transform);
                Button button = go.GetComponent<Button>();
                Text text = go.GetComponent<Text>();
                if (button != null)
                    output.WriteLine("[" + path + "] " + button.GetComponentInChildren<Text>()?.text + (button.interactable ? "" : " (disabled)"));
                else if (go.GetComponent<InputField>() is InputField field)
                    output.WriteLine("<" + path + "> " + field.text);
                else if (go.GetComponent<TextMesh>() is TextMesh label && label.text != "")
                    output.WriteLine(path + ": " + label.text);
                else if (text != null && text.text != "" && !(go.name == "Text" && go.transform.parent?.GetComponent<Button>() != null)
                    && (go.GetComponent<CanvasRenderer>()?.GetAlpha() ?? 1) > 0)
                    output.WriteLine(path + ": " + text.text);
            }
        }

        static string Path(Transform t)
        {
            if (t.parent == null) return t.name;
            // Counts the same-named siblings before t, giving the #N form that Find parses. The
            // third Tile under Row0 prints as Map/Row0/Tile#3, and the first as plain Tile.
            int same = Named(t.parent, t.name).TakeWhile(c => c != t).Count();
            return Path(t.parent) + "/" + t.name + (same > 0 ? "#" + (same + 1) : "");
        }

        /// <summary>The children of that name that are not destroyed, in order.</summary>
        static IEnumerable<Transform> Named(Transform parent, string name)
        {
            return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).Where(c => c != null && c.name == name);
        }

        static char Cell(Tile tile)
        {
            // The first letter is upper-cased, so a player named ann shows as A.
            if (tile.playerAbove != null) return char.ToUpper(tile.playerAbove.playerName[0]);
            if (tile.obstacleAbove != null) return tile.obstacleAbove.tag == "Chest" ? 'C' : 'V';
            if (tile.tag != "Walkable") return '#';
            Color c = tile.material.color;
            // Colours are compared exactly. Yellow and blue win over the move and range colours,
            // which count only on selectable tiles.
            if (c == Color.yellow) return 'y';
            if (c == Color.blue) return 'b';
            if (c == tile.movementColor && tile.isSelectable) return 'g';
            if (c == tile.rangeAreaColor && tile.isSelectable) return 'r';
            // The ability colour counts only when it differs from the tile's initial colour.
            if (c == tile.abilityAreaColor && c != tile.initialColor) return 'a';
            return tile.deathZone ? '~' : '.';
        }
    }
}
