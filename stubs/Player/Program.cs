// Stand-in for the phone: starts the game on a data folder and reads commands, one a line.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// The data folder is the argument after --data, else JALMEVIA_DATA, else one in the user's
        /// local data; the game log goes to player.log in it.
        /// </summary>
        public static int Main(string[] aArgs)
        {
            int lIndex = Array.IndexOf(aArgs, "--data");
            string lData = lIndex >= 0 && lIndex + 1 < aArgs.Length ? aArgs[lIndex + 1]
                : Environment.GetEnvironmentVariable("JALMEVIA_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalmeVia");
            Directory.CreateDirectory(lData);
            using (var lLog = new StreamWriter(Path.Combine(lData, "player.log"), true) { AutoFlush = true })
            {
                Debug.Output = lLog;
                Console.WriteLine("JalmeVia on the Player, data in " + lData);
                PlayerHost.Boot(lData);
                PlayerHost.Run(3f);
                Console.WriteLine(Commands.Screens());
                Console.WriteLine(Commands.HELP);
                for (string lLine = Console.ReadLine(); lLine != null && lLine.Trim() != "quit"; lLine = Console.ReadLine())
                    Console.WriteLine(Commands.Execute(lLine));
            }
            return 0;
        }
    }
}
