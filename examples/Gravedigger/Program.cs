using System;
using System.IO;
using UnityEngine;

namespace Valtanex.Example
{
    public static class Program
    {
        /// <summary>Builds the scene and plays typed input. --data DIR: the folder of the save and PlayerPrefs.</summary>
        public static void Main(string[] args)
        {
            int at = Array.IndexOf(args, "--data");
            TextHost.DataPath = at >= 0 && at + 1 < args.Length
                ? args[at + 1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gravedigger");
            TextHost.RegisterScene(Scene.Name, Scene.Build);
            TextHost.LoadScene(Scene.Name);
            TextHost.Run(Console.In);
        }
    }
}
