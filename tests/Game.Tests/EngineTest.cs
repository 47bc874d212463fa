using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world, a fresh PlayerPrefs file and a fixed seed.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), $"prefs-{Guid.NewGuid():N}.json");

    protected EngineTest()
    {
        StandIn.Reset(prefsFile: PrefsFile, seed: 1);
    }

    public void Dispose()
    {
        StandIn.Reset();
        if (File.Exists(PrefsFile)) File.Delete(PrefsFile);
    }

    // Loads a scene as the host builds it: a Main Camera and the scene's setup component.
    protected static void LoadScene<TSetup>(string scene) where TSetup : Component
    {
        RegisterScene<TSetup>(scene);
        StandIn.LoadScene(scene);
    }

    protected static void RegisterScene<TSetup>(string scene) where TSetup : Component
    {
        StandIn.RegisterScene(scene, () =>
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>().orthographicSize = 5f;
            cam.transform.position = new Vector3(0, 0, -10);
            Make<TSetup>();
        });
    }

    // A returning player who skips the opening: Space advances the intro dialogue until input opens.
    protected static PlayerController OpenBattle()
    {
        PlayerPrefs.SetInt("FORCE_RESET_V1", 1);
        PlayerPrefs.SetInt("SkipOpening", 1);
        LoadScene<ShootingSceneSetup>("ShootingScene");
        Frames(1);
        TapUntil(() => !StageManager.IsInputBlocked);
        return PlayerController.Instance;
    }

    // Taps Space (it advances dialogues and stories) until the condition holds.
    protected static void TapUntil(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            Tap("Space");
            Frames(3);
        }
        Assert.True(done());
    }

    protected static bool Shows(string text) =>
        UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text && t.gameObject.activeInHierarchy);

    protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    protected static void Frames(int n) => StandIn.RunFrames(n);

    // Press and release the left button at a screen point.
    protected static void Click(float x, float y)
    {
        StandIn.MoveMouse(x, y);
        StandIn.MouseButton(true);
        Frames(1);
        StandIn.MouseButton(false);
        Frames(1);
    }

    // A click in the middle of the element; on an overlay canvas its world corners are screen pixels.
    protected static void Click(Component ui)
    {
        var c = new Vector3[4];
        ((RectTransform)ui.transform).GetWorldCorners(c);
        Click((c[0].x + c[2].x) / 2f, (c[0].y + c[2].y) / 2f);
    }

    protected static void Tap(string key)
    {
        StandIn.KeyDown(key);
        Frames(1);
        StandIn.KeyUp(key);
        Frames(1);
    }
}
