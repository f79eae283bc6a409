// Stand-in for the Unity player (the host's part only, not the engine): creates the GameObject
// holding the edition's root view (NoesisView) and the app (App) with App's serialized fields set
// as the engine sets them, runs frames of UnityEngine.StandIn.EngineLoop until closed (Ctrl+C) or
// for --frames N, then quits. It prints what the root view shows whenever that changes.
// Options: --edition mobile|coach (default mobile), --platform <RuntimePlatform> (default
// LinuxPlayer), --data <folder> (the persistent data folder), --server <url> (written to
// ApplicationSettings.json in the data folder), --frames N.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Noesis;
using Path = System.IO.Path;
using NoesisUnity;
using TELTALIA.Coach;
using UnityEngine;
using UnityEngine.StandIn;

namespace StandInPlayer
{
    public static class Player
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            string value(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;

            EngineLoop.Platform = Enum.Parse<RuntimePlatform>(value("platform", "LinuxPlayer"));
            if (options.ContainsKey("data"))
            {
                EngineLoop.PersistentDataPath = Path.GetFullPath(options["data"]);
            }
            if (options.ContainsKey("server"))
            {
                SetServer(options["server"]);
            }
            var view = Start(value("edition", "mobile") == "mobile");

            var frames = int.Parse(value("frames", "-1"));
            var closed = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; closed = true; };
            var shown = "";
            for (int frame = 1; !closed && frame != frames + 1; frame++)
            {
                EngineLoop.Frame();
                var parts = new List<string>();
                describe(view.Content, parts);
                var now = string.Join(" ", parts);
                if (now != shown)
                {
                    Console.WriteLine("[frame " + frame + "] " + now);
                    shown = now;
                }
                Thread.Sleep(16);
            }
            EngineLoop.Quit();
        }

        /// <summary>Points the app at the server: ApplicationSettings.json in the data folder.</summary>
        public static void SetServer(string url)
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "ApplicationSettings.json"), new JObject { ["ServerAddress"] = url }.ToString());
        }

        /// <summary>
        /// Creates the app's GameObject as the scene holds it; the next frame starts it.
        /// </summary>
        public static NoesisView Start(bool mobileVersion)
        {
            var gameObject = new GameObject("App");
            var view = gameObject.AddComponent<NoesisView>();
            view.Xaml = "Assets/Manager/Views/" + (mobileVersion ? "Mobile" : "Coach") + "/Root.xaml";
            var app = gameObject.AddComponent<App>();
            var fields = new Dictionary<string, object>
            {
                ["mobileVersion"] = mobileVersion,
                ["applicationVersion"] = "1.0.0",
                ["bundleVersion"] = 1,
                ["portraitModeWidth"] = 1080,
                ["landscapeModeHeight"] = 1080,
            };
            foreach (var field in fields)
            {
                typeof(App).GetField(field.Key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(app, field.Value);
            }
            return view;
        }

        /// <summary>
        /// Adds each visible named Border that shows a view, with the view's type, and the texts of
        /// a dialog: "PartialViewContainer=PackagesView DialogContainer=UserControl (Title | Text)".
        /// </summary>
        private static void describe(DependencyObject element, List<string> parts)
        {
            if (element is UIElement ui && ui.Visibility != Visibility.Visible)
            {
                return;
            }
            if (element is Border border && !string.IsNullOrEmpty(border.Name) && border.Child is ContentControl)
            {
                var texts = new List<string>();
                if (border.Name == "DialogContainer")
                {
                    collectTexts(border.Child, texts);
                }
                parts.Add(border.Name + "=" + border.Child.GetType().Name + (texts.Count == 0 ? "" : " (" + string.Join(" | ", texts) + ")"));
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                describe(VisualTreeHelper.GetChild(element, i), parts);
            }
        }

        private static void collectTexts(DependencyObject element, List<string> texts)
        {
            if (element is TextBlock textBlock && !string.IsNullOrEmpty(textBlock.Text))
            {
                texts.Add(textBlock.Text);
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                collectTexts(VisualTreeHelper.GetChild(element, i), texts);
            }
        }
    }
}
