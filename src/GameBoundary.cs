using UnityEngine;

/// <summary>
/// Defines the playable area (combat zone) below the top HUD.
/// 4 scene markers define left, right, top, bottom edges.
/// Boundary markers are NOT auto-detected — you must assign them manually.
/// </summary>
public class GameBoundary : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. Anything read before then sees null.
    /// </summary>
    public static GameBoundary Instance { get; private set; }

    [Header("Scene Markers (optional — overrides calculated bounds)")]
    [Tooltip("Transform that sets the left boundary position in the Scene. Only the X value is used.")]
    [SerializeField] private Transform leftBoundMarker;

    [Tooltip("Transform that sets the right boundary position in the Scene. Only the X value is used.")]
    [SerializeField] private Transform rightBoundMarker;

    [Tooltip("Transform that sets the top boundary position in the Scene. Only the Y value is used.")]
    [SerializeField] private Transform topBoundMarker;

    [Tooltip("Transform that sets the bottom boundary position in the Scene. Only the Y value is used.")]
    [SerializeField] private Transform bottomBoundMarker;

    [Header("Calculated Bounds (used when markers are NOT assigned)")]
    [Tooltip("Fraction from the top of the screen where the combat area ends. Default: 0.12 (12% from top = 88% screen point)")]
    [SerializeField, Range(0f, 0.5f)]
    private float topFraction = 0.1062f;

    [Tooltip("Fraction from the bottom of the screen where the combat area starts. Default: 0.22")]
    [SerializeField, Range(0f, 0.5f)]
    private float bottomFraction = 0.22f;

    /// <summary>World X of the left boundary (leftBoundMarker X position or the camera's left edge)</summary>
    public float LeftBound { get; private set; }

    /// <summary>World X of the right boundary (rightBoundMarker X position or the camera's right edge)</summary>
    public float RightBound { get; private set; }

    /// <summary>World Y of the top boundary (topBoundMarker Y position or calculated from topFraction)</summary>
    public float TopBound { get; private set; }

    /// <summary>World Y of the bottom boundary (bottomBoundMarker Y position or calculated from bottomFraction)</summary>
    public float BottomBound { get; private set; }

    private Camera mainCamera;

    private void Awake()
    {
        // A second GameBoundary destroys its whole GameObject and returns before computing bounds,
        // so it never overwrites the active bounds.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        mainCamera = Camera.main;
        // Bounds are computed only once here. Later moves of the camera or the markers are not
        // picked up.
        CalculateBoundaries();
    }

    public float BottomScreenFraction => bottomFraction;
    /// <summary>
    /// Screen fraction measured from the bottom. With topFraction 0.1062 this is 0.8938.
    /// </summary>
    public float TopScreenFraction => 1f - topFraction;

    private void CalculateBoundaries()
    {
        // Without a main camera every bound stays at 0, even when all four markers are assigned.
        if (mainCamera == null) return;

        // The fallback bounds are built around world origin and do not use the camera's position.
        // For example, with orthoSize 5 and aspect 16:9: left -8.89, right 8.89, top 5 - 10 *
        // 0.1062 ≈ 3.94, bottom -5 + 10 * 0.22 = -2.2.
        float orthoSize = mainCamera.orthographicSize;
        float camHeight = orthoSize * 2f;
        float camWidth = camHeight * mainCamera.aspect;

        LeftBound = leftBoundMarker != null ? leftBoundMarker.position.x : -camWidth * 0.5f;
        RightBound = rightBoundMarker != null ? rightBoundMarker.position.x : camWidth * 0.5f;
        TopBound = topBoundMarker != null ? topBoundMarker.position.y : (orthoSize - camHeight * topFraction);
        BottomBound = bottomBoundMarker != null ? bottomBoundMarker.position.y : (-orthoSize + camHeight * bottomFraction);
    }

    /// <summary>
    /// Check if a position is inside the playable area (below HUD, above void)
    /// </summary>
    public bool IsInsidePlayArea(Vector3 position)
    {
        return position.x >= LeftBound && position.x <= RightBound &&
               position.y >= BottomBound && position.y <= TopBound;
    }

    /// <summary>
    /// Check if a position is inside with padding
    /// </summary>
    public bool IsInsideWithPadding(Vector3 position, float padding)
    {
        // Padding shrinks every edge inward by the same world distance.
        return position.x >= (LeftBound + padding) && position.x <= (RightBound - padding) &&
               position.y >= (BottomBound + padding) && position.y <= (TopBound - padding);
    }

    /// <summary>
    /// Clamp a position to stay within the play area
    /// </summary>
    public Vector3 ClampToPlayArea(Vector3 position, float padding = 0f)
    {
        position.x = Mathf.Clamp(position.x, LeftBound + padding, RightBound - padding);
        position.y = Mathf.Clamp(position.y, BottomBound + padding, TopBound - padding);
        return position;
    }

    /// <summary>
    /// Get a random spawn position just beyond the right edge of the play area
    /// </summary>
    public Vector3 GetRandomSpawnPosition(float padding = 0.5f, float spawnY = 0f)
    {
        // Spawn from Right
        float x = RightBound + 1.5f;
        // The X position is fixed 1.5 units past the right edge, outside the play area.
        // Random.Range with floats can return either end of the range.
        float y = Random.Range(BottomBound + padding, TopBound - padding);
        return new Vector3(x, y, 0f);
    }

    private void OnDrawGizmos()
    {
        float left, right, top, bottom;

        // At play time the gizmo draws the bounds cached in Awake. Marker moves made during play
        // are not reflected.
        if (Application.isPlaying)
        {
            left = LeftBound;
            right = RightBound;
            top = TopBound;
            bottom = BottomBound;
        }
        else
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            float orthoSize = cam.orthographicSize;
            float camHeight = orthoSize * 2f;
            float camWidth = camHeight * cam.aspect;
            // This repeats CalculateBoundaries. Both must change together, or the gizmo will
            // disagree with the runtime bounds.
            left = leftBoundMarker != null ? leftBoundMarker.position.x : -camWidth * 0.5f;
            right = rightBoundMarker != null ? rightBoundMarker.position.x : camWidth * 0.5f;
            top = topBoundMarker != null ? topBoundMarker.position.y : (orthoSize - camHeight * topFraction);
            bottom = bottomBoundMarker != null ? bottomBoundMarker.position.y : (-orthoSize + camHeight * bottomFraction);
        }

        Gizmos.color = Color.green;
        float width = right - left;
        float height = top - bottom;
        Gizmos.DrawWireCube(new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, 0f), new Vector3(width, height, 0f));

        Gizmos.color = Color.yellow;
        float markerRadius = 0.15f;
        if (leftBoundMarker != null) Gizmos.DrawSphere(leftBoundMarker.position, markerRadius);
        if (rightBoundMarker != null) Gizmos.DrawSphere(rightBoundMarker.position, markerRadius);
        if (topBoundMarker != null) Gizmos.DrawSphere(topBoundMarker.position, markerRadius);
        if (bottomBoundMarker != null) Gizmos.DrawSphere(bottomBoundMarker.position, markerRadius);
    }
}
