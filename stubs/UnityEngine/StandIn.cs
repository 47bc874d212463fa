// Stand-in for the Unity engine (not Unity's code): the hooks that only the host and the tests call (not Unity API).
using System;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        // Clears the world, time, input, scenes, caches and the random seed: a fresh start.
        public static void Reset(string prefsFile = null, int seed = 0)
        {
            World.Reset();
            TriggerPass.Reset();
            Time.Reset();
            InputState.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Open(prefsFile);
            Random.Seed(seed);
            Application.quitRequested = false;
        }

        // True once the game has called Application.Quit.
        public static bool HasQuit => Application.quitRequested;

        public static void RegisterScene(string name, Action builder) => SceneManager.Builders[name] = builder;
        public static string[] RegisteredScenes => SceneManager.Builders.Keys.ToArray();
        public static bool HasScene(string name) => SceneManager.Builders.ContainsKey(name);

        // Loads a scene at once, as the player does at start.
        public static void LoadScene(string name) => SceneManager.Load(name);

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) World.RunFrame();
        }

        // Key names as the Input System's (Space, Z, Escape, Enter, LeftArrow, Digit1, PageUp, F5, Shift).
        public static void KeyDown(string key) => Key(key).target = true;
        public static void KeyUp(string key) => Key(key).target = false;
        private static string Canonical(string key) => key == "LeftShift" || key == "RightShift" ? "Shift" : key == "Return" ? "Enter" : key;
        private static InputSystem.Controls.KeyControl Key(string key) =>
            Keyboard.current[Canonical(key)] ?? throw new ArgumentException("Unknown key: " + key);

        // Screen pixels, origin bottom-left.
        public static void MoveMouse(float x, float y) => Mouse.current.position.value = new Vector2(x, y);
        public static void MouseButton(bool down) => Mouse.current.leftButton.target = down;
        public static void Scroll(float dy) => Mouse.current.pendingScroll += dy;

        // One line per visible Text, Image, TextMesh and SpriteRenderer, in draw order.
        public static string ListScreen() => ScreenListing.Build();
    }
}
