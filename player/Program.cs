// The player's entry: `dotnet run --project player [-- <first scene>] [--data DIR]`, then one command a line.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string firstScene = "LevelSelect";
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".conveyor-game");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else firstScene = args[i];
            }
            var game = new GamePlayer(FindAssets(), dataDir);
            SFB.StandaloneFileBrowser.ReadAnswer = Console.ReadLine;
            game.Start(firstScene);
            Console.Out.WriteLine($"Started in scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}. Type commands, one a line (dump, tile X Y, click NAME, key NAME, frames N, quit...).");
            string line;
            while (!game.Quit && (line = Console.ReadLine()) != null)
            {
                try { Console.Out.Write(game.Run(line)); }
                catch (Exception e) { Console.Error.WriteLine($"{line}: {e.Message}"); }
            }
            UnityEngine.PlayerPrefs.Save();
            return 0;
        }

        // The game's Assets folder: in the working directory or above the program.
        static string FindAssets()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources"))) return Path.Combine(dir.FullName, "Assets");
            return Path.GetFullPath("Assets");
        }
    }
}
