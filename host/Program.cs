using System;

namespace Host
{
    /// <summary>
    /// The start: builds MainMenuScene, then runs one typed command a line until quit or end of input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var commands = new Commands(Console.Out);
            Console.WriteLine("Type commands (click PATH, tile X Y, show, quit, ...); see README.");
            string line;
            while (!commands.Quit && (line = Console.ReadLine()) != null)
                commands.Run(line);
        }
    }
}
