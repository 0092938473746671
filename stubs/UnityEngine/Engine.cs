// Stand-in for the Unity engine, which no registry serves: time, input, GUI, paths and logging, with
// only the members the warehouse scripts and the start call. There is no keyboard, mouse or screen
// here: the host sets the input and reads back what GUI drew.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;

        /// <summary>
        /// The loop runs one fixed step a frame, so a frame lasts a fixed step.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public enum KeyCode
    {
        A,
        D,
        E,
        Q,
        S,
        W
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<int> mouseButtonsHeld = new HashSet<int>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);

        public static bool GetMouseButton(int button) => mouseButtonsHeld.Contains(button);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0f;
    }

    public static class GUI
    {
        /// <summary>
        /// The texts drawn since the host last cleared the screen.
        /// </summary>
        public static readonly List<string> screen = new List<string>();

        public static void Box(Rect position, string text)
        {
            screen.Add(text);
        }
    }

    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
