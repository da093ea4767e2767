using System;
using System.IO;
using UnityEngine;

namespace KrutoiPovorot.Example
{
    public static class Program
    {
        /// <summary>Registers the scenes, loads the main menu and plays typed input. --data DIR: where progress is kept.</summary>
        public static void Main(string[] args)
        {
            int at = Array.IndexOf(args, "--data");
            TextHost.DataPath = at >= 0 && at + 1 < args.Length
                ? args[at + 1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KrutoiPovorot");
            Scenes.Register();
            TextHost.LoadScene(RaceGame.MainMenuSceneName);
            TextHost.Run(Console.In);
        }
    }
}
