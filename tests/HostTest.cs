using System;
using System.IO;
using UnityEngine;

namespace Games.Tests
{
    /// <summary>A fresh text host for each test, with its own data folder; typed lines in, screen text out.</summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so save files never leak between tests.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "games-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Output = new StringWriter();

        protected HostTest()
        {
            // TextHost is static. The assembly disables test parallelization so no two tests share
            // it at once.
            TextHost.Reset();
            TextHost.Log = Output;
            TextHost.Output = Output;
            TextHost.DataPath = DataDir;
        }

        /// <summary>No exception may escape the games' code in any test.</summary>
        public void Dispose()
        {
            // The text is read before Reset. The assertion runs last, so a failing test still
            // removes its folder.
            string output = Output.ToString();
            TextHost.Reset();
            TextHost.Log = Console.Out;
            TextHost.Output = Console.Out;
            Directory.Delete(DataDir, true);
            Xunit.Assert.DoesNotContain("[исключение]", output);
        }

        protected void StartGravedigger()
        {
            TextHost.RegisterScene(Valtanex.Example.Scene.Name, Valtanex.Example.Scene.Build);
            TextHost.LoadScene(Valtanex.Example.Scene.Name);
        }

        protected void StartKrutoiPovorot()
        {
            KrutoiPovorot.Example.Scenes.Register();
            TextHost.LoadScene(KrutoiPovorot.RaceGame.MainMenuSceneName);
        }

        /// <summary>Typed input, a command a line, as the example reads it.</summary>
        protected void Play(string lines)
        {
            // One command per line. The split is only on '\n'.
            foreach (var line in lines.Split('\n')) TextHost.Execute(line);
        }

        /// <summary>What `screen` prints now.</summary>
        protected string Screen() => TextHost.Screen();
    }
}
