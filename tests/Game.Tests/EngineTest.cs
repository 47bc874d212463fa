using System;
using System.IO;
using UnityEngine;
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

    protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    protected static void Frames(int n) => StandIn.RunFrames(n);

    protected static void Tap(string key)
    {
        StandIn.KeyDown(key);
        Frames(1);
        StandIn.KeyUp(key);
        Frames(1);
    }
}
