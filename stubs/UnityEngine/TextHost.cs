// Stand-in for Unity: the text host. It runs the frame loop, gives the games keyboard and mouse
// input typed as lines, and shows what is on screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TextHost
    {
        public const int FramesPerSecond = 60;
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();

        /// <summary>Where Debug lines go.</summary>
        public static TextWriter Log { get; set; } = Console.Out;

        /// <summary>Where the screen and the host's own answers go.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static bool Quitting => Application.quitRequested;

        /// <summary>The folder of saves and PlayerPrefs (Application.persistentDataPath).</summary>
        public static string DataPath
        {
            get => Application.persistentDataPath;
            set { Directory.CreateDirectory(value); Application.persistentDataPath = value; }
        }

        public static void RegisterScene(string name, Action build) => Scenes[name] = build;
        public static void RegisterResource(string path, Object asset) => Resources[path] = asset;

        /// <summary>Builds the scene registered under that name in place of the current one, and shows its first frame.</summary>
        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
            Lifecycle.EndFrame();
            Frame();
        }

        /// <summary>One frame; a scene loaded at its end gets its first frame too.</summary>
        public static void Frame()
        {
            bool loaded = true;
            while (loaded && !Quitting)
            {
                loaded = Lifecycle.Frame(1f / FramesPerSecond);
                InputState.EndFrame();
            }
        }

        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds * FramesPerSecond));
            for (int i = 0; i < frames && !Quitting; i++) Frame();
        }

        /// <summary>Commands a line each until quit or the end of input (which quits).</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!Quitting && (line = input.ReadLine()) != null) Execute(line);
            Application.Quit();
        }

        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "wait": Wait(Number(words[1])); break;
                    case "press": Press(Key(words[1])); break;
                    case "hold": Hold(words[1].Split('+').Select(Key).ToArray(), Number(words[2])); break;
                    case "down": InputState.Press(Key(words[1])); Frame(); break;
                    case "up": InputState.Held.Remove(Key(words[1])); Frame(); break;
                    case "mouse": InputState.MouseDelta = new Vector2(Number(words[1]), Number(words[2])); Frame(); break;
                    case "scroll": InputState.Scroll = Number(words[1]); Frame(); break;
                    case "click": if (!Click(rest)) Output.WriteLine($"нет кнопки «{rest}»"); break;
                    case "set":
                        string slider = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                        if (!SetSlider(slider, Number(words[words.Length - 1]))) Output.WriteLine($"нет ползунка «{slider}»");
                        break;
                    case "drag":
                        string target = string.Join(" ", words.Skip(1).Take(words.Length - 5));
                        var n = words.Skip(words.Length - 4).Select(Number).ToArray();
                        if (!Drag(target, new Vector2(n[0], n[1]), new Vector2(n[2], n[3]))) Output.WriteLine($"нет объекта «{target}»");
                        break;
                    case "screen": Frame(); Output.Write(Screen()); break;
                    case "quit": Application.Quit(); break;
                    default: Output.WriteLine($"неизвестная команда: {line}"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Output.WriteLine($"не понял: {line} ({e.Message})");
            }
        }

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static KeyCode Key(string s) =>
            Enum.TryParse(s, true, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k) && k != KeyCode.None
                ? k : throw new ArgumentException($"нет клавиши {s}");

        public static void Press(KeyCode key)
        {
            InputState.Press(key);
            Frame();
            InputState.Held.Remove(key);
        }

        public static void Hold(KeyCode[] keys, float seconds)
        {
            foreach (var k in keys) InputState.Press(k);
            Wait(seconds);
            foreach (var k in keys) InputState.Held.Remove(k);
        }

        static string Normalize(string s) => string.Join(" ", (s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        static IEnumerable<string> Labels(Component c) =>
            c.GetComponentsInChildren<Text>().Where(t => t.enabled).Select(t => t.text)
                .Concat(c.GetComponentsInChildren<TMP_Text>().Where(t => t.enabled).Select(t => t.text));

        /// <summary>Clicks the active, interactable button with that label (its own text or a child's);
        /// "LABEL #N" clicks the N-th of them, in the order that the screen shows them.</summary>
        public static bool Click(string label)
        {
            int nth = 1;
            var numbered = Regex.Match(label, @"^(.*\S)\s+#(\d+)$");
            if (numbered.Success) { label = numbered.Groups[1].Value; nth = int.Parse(numbered.Groups[2].Value); }
            var button = Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
                .Where(b => b.isActiveAndEnabled && b.IsInteractable()
                    && Labels(b).Any(t => string.Equals(Normalize(t), Normalize(label), StringComparison.OrdinalIgnoreCase)))
                .ElementAtOrDefault(nth - 1);
            if (button == null) { Frame(); return false; }
            button.onClick.Invoke();
            Frame();
            return true;
        }

        public static bool SetSlider(string name, float value)
        {
            var slider = Object.FindObjectsByType<Slider>(FindObjectsSortMode.None)
                .FirstOrDefault(s => s.isActiveAndEnabled && s.IsInteractable() && s.name == name);
            if (slider != null) slider.value = value;
            Frame();
            return slider != null;
        }

        /// <summary>Pointer down, a drag in ten frames and up, on the UI object; points are relative to its centre.</summary>
        public static bool Drag(string name, Vector2 from, Vector2 to)
        {
            var go = Lifecycle.AllObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy && o.transform is RectTransform);
            if (go == null) { Frame(); return false; }
            Vector2 center = ((RectTransform)go.transform).ScreenCenter;
            var data = new PointerEventData(null) { position = center + from };
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            Frame();
            const int steps = 10;
            for (int i = 1; i <= steps; i++)
            {
                Vector2 next = center + from + (to - from) * (i / (float)steps);
                data.delta = next - data.position;
                data.position = next;
                foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
                Frame();
            }
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            Frame();
            return true;
        }

        /// <summary>The enabled camera, every visible text (and slider) and the GUI boxes of the last frame.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder("--- экран ---\n");
            var camera = Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.targetTexture == null);
            sb.Append("камера: ").Append(camera != null ? camera.name : "нет").Append('\n');
            foreach (var go in Lifecycle.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    string text = c is Text t && t.enabled ? t.text : c is TMP_Text m && m.enabled ? m.text : null;
                    if (!string.IsNullOrWhiteSpace(text)) sb.Append(text.Replace("\n", " | ")).Append('\n');
                    if (c is Slider s && s.enabled) sb.Append($"ползунок «{go.name}»: {s.value.ToString("0.00", CultureInfo.InvariantCulture)}\n");
                }
            }
            foreach (var box in GUI.Boxes) sb.Append("[GUI] ").Append(box.Replace("\n", " | ")).Append('\n');
            return sb.ToString();
        }

        /// <summary>Everything destroyed and forgotten: time, input, scenes, resources. For a fresh start.</summary>
        public static void Reset()
        {
            Lifecycle.Reset();
            Time.Reset();
            InputState.Reset();
            Scenes.Clear();
            Resources.Clear();
            GUI.Boxes.Clear();
            Application.quitRequested = false;
        }
    }
}
