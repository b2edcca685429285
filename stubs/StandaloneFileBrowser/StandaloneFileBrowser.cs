// Stand-in for the StandaloneFileBrowser file-dialog plug-in (not the plug-in): there is no window to open a
// dialog in, so each panel asks for the path on the console and returns what was typed (empty for cancel).
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        // Where the answers are read from; the player points it at its own command input.
        public static Func<string> ReadAnswer = Console.ReadLine;

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
            => Ask($"{title}: path to save (default name {defaultName}.{extension}, empty to cancel)");

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string answer = Ask($"{title}: path of a .{extension} file to open (empty to cancel)");
            return answer.Length == 0 ? new string[0] : new[] { answer };
        }

        static string Ask(string prompt)
        {
            Console.Out.WriteLine(prompt);
            return (ReadAnswer() ?? "").Trim();
        }
    }
}
