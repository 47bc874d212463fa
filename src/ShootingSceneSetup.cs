using UnityEngine;

/// <summary>
/// Start of the battle scene ("ShootingScene"). Holds the HUD layout fractions (screen-height
/// anchors for the bars, screen-width anchors for the bomb and power boxes) that RightUIDecorator
/// and CombatHeartGauge read; the defaults equal their fallbacks.
/// </summary>
public class ShootingSceneSetup : MonoBehaviour
{
    public static ShootingSceneSetup Instance { get; private set; }

    [Header("HUD Layout (screen fractions)")]
    public float hudBarMaxY = 0.22f;
    public float hudBarMinY = 0.15f;
    public float topBarMinY = 0.88f;
    public float bombMaxX = 0.36f;
    public float powerMaxX = 0.62f;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // The scene objects are created here (see JOBS.md, battle scene).
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
