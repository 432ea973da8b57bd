using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh start of the game at the main menu, driven by the host's typed commands.
    /// </summary>
    public class Game
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly Commands Commands;

        public Game(int seed = 1)
        {
            Debug.output = Output;
            Commands = new Commands(Output);
            Random.InitState(seed);
        }

        public Game Run(params string[] lines)
        {
            foreach (string line in lines) Commands.Run(line);
            return this;
        }

        /// <summary>What `show` prints now.</summary>
        public string Screen()
        {
            var before = Output.ToString().Length;
            Commands.Show();
            return Output.ToString().Substring(before);
        }

        /// <summary>Menu, name, host as the class, then wait for the match scene to set up.</summary>
        public static Game Hosted(string className = "Mage", string name = "Alice", GameManager.GameMode mode = GameManager.GameMode.TEST, int seed = 1)
        {
            var game = new Game(seed);
            Scenes.mode = mode;
            return game.Run("click Canvas/Characters/" + className, "type Canvas/PlayerName " + name, "click Canvas/Play", "host", "wait 0.1");
        }

        public static PlayerController Player(string name)
        {
            return GameManager.Instance.players.Concat(Object.FindObjectOfType<GameManager>().players)
                .First(p => p.playerName == name);
        }
    }
}
