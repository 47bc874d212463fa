// Stand-in for the Unity engine (not Unity's code): Camera (orthographic point conversions), Screen, Cursor and Application.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// The screen size stays 1920 by 1080 unless host code sets it, whereas Unity reports the
        /// real size of the window.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>
        /// Always true here; in Unity it is false while the editor is in edit mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Only writes the URL to the console, where Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[Application] OpenURL " + url);
        // Logs and asks the host to end its frame loop.
        internal static bool quitRequested;
        public static void Quit()
        {
            Console.WriteLine("[Application] Quit");
            quitRequested = true;
        }
    }

    // Always treated as orthographic, looking down +z with no rotation, at transform.position.
    public class Camera : Behaviour
    {
        /// <summary>
        /// A new camera here starts orthographic, unlike Unity, whose new cameras are perspective.
        /// </summary>
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Rect m_Rect = new Rect(0, 0, 1, 1);
        [NonSerialized] private float? fixedAspect;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public Rect rect
        {
            get => m_Rect;
            set
            {
                // Kept inside the screen, as Unity does.
                float x0 = Mathf.Clamp01(value.x), y0 = Mathf.Clamp01(value.y);
                float x1 = Mathf.Clamp01(value.x + value.width), y1 = Mathf.Clamp01(value.y + value.height);
                m_Rect = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
            }
        }

        public Rect pixelRect => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);

        // Width over height of the camera's part of the screen, unless set.
        public float aspect
        {
            get
            {
                if (fixedAspect.HasValue) return fixedAspect.Value;
                Rect p = pixelRect;
                return p.height > 0 ? p.width / p.height : (float)Screen.width / Screen.height;
            }
            set => fixedAspect = value;
        }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in World.AllObjects())
                {
                    if (!go.CompareTag("MainCamera") || !go.activeInHierarchy) continue;
                    foreach (Camera cam in go.GetComponents<Camera>())
                        if (cam.enabled) return cam;
                }
                return null;
            }
        }

        // Set only while a camera renders, which never happens here.
        public static Camera current => null;

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float halfH = m_OrthographicSize, halfW = halfH * aspect;
            return new Vector3(c.x + (position.x * 2f - 1f) * halfW, c.y + (position.y * 2f - 1f) * halfH, c.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float halfH = m_OrthographicSize, halfW = halfH * aspect;
            float vx = halfW != 0 ? (position.x - c.x) / (2f * halfW) + 0.5f : 0.5f;
            float vy = halfH != 0 ? (position.y - c.y) / (2f * halfH) + 0.5f : 0.5f;
            return new Vector3(vx, vy, position.z - c.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0 ? (position.x - p.x) / p.width : 0f, p.height != 0 ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
    }
}
