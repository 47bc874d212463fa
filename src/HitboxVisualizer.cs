/*
 * Outlines a 2D collider in the running game with a LineRenderer on a child object, and in the
 * Scene view with gizmos. Start builds the line once from the collider type, then LateUpdate moves
 * its points after the frame's movement. The static ShowHitboxes flag switches every instance at
 * once, while alwaysShow keeps one visible.
 */
using UnityEngine;

public class HitboxVisualizer : MonoBehaviour
{
    public static bool ShowHitboxes = false;  // ゴ切り替えで表示/非表示
    public bool alwaysShow = false;           // 個別に常時表示

    /// <summary>
    /// Read once when the line is built, so later changes reach only the gizmos.
    /// </summary>
    public Color hitboxColor = Color.green;
    private Collider2D col;
    private LineRenderer lineRenderer;

    void Start()
    {
        col = GetComponent<Collider2D>();
        SetupLineRenderer();
    }

    void OnDestroy()
    {
        // Each instance made its own material.
        if (lineRenderer != null) Destroy(lineRenderer.material);
    }

    void SetupLineRenderer()
    {
        if (col == null) return;

        // 子オブジェクトとして当たり判定線を作成（親のスケールに左右されない）
        GameObject lineObj = new GameObject("_HitboxLine");
        lineObj.transform.SetParent(transform, false);
        lineObj.transform.localPosition = Vector3.zero;
        lineObj.transform.localRotation = Quaternion.identity;
        lineObj.transform.localScale = Vector3.one;

        lineRenderer = lineObj.AddComponent<LineRenderer>();
        // World-space points mean LateUpdate has to recompute them whenever the object moves.
        lineRenderer.useWorldSpace = true;
        // With loop on, the last point joins the first, so four corners are enough for a box.
        lineRenderer.loop = true;
        lineRenderer.widthMultiplier = 0.08f;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        lineRenderer.startColor = hitboxColor;
        lineRenderer.endColor = hitboxColor;
        lineRenderer.sortingOrder = 999;
        lineRenderer.receiveShadows = false;
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // 線の頂点数を決定
        if (col is BoxCollider2D)
        {
            lineRenderer.positionCount = 4;
        }
        else if (col is CircleCollider2D)
        {
            lineRenderer.positionCount = 32;
        }
        else
        {
            // Other collider shapes get no points, and neither branch in LateUpdate draws them.
            lineRenderer.positionCount = 0;
        }
    }

    void LateUpdate()
    {
        if (lineRenderer == null) return;

        // 表示判定：グローバル表示ON or 個別常時表示 & コライダー有効
        lineRenderer.enabled = (ShowHitboxes || alwaysShow) && col != null && col.enabled;
        // Points are only refreshed while shown, so a newly enabled line gets correct positions in
        // the same frame.
        if (!lineRenderer.enabled) return;

        if (col is BoxCollider2D boxCol)
        {
            // Corners are laid out axis-aligned from lossyScale, ignoring rotation: a 0.18 box on
            // a scale-4 bat gives half-extents of 0.36.
            Vector2 scaledSize = boxCol.size * (Vector2)transform.lossyScale;
            Vector3 worldOffset = transform.TransformPoint(boxCol.offset);
            float halfW = scaledSize.x * 0.5f;
            float halfH = scaledSize.y * 0.5f;

            lineRenderer.SetPosition(0, worldOffset + new Vector3(-halfW,  halfH, 0));
            lineRenderer.SetPosition(1, worldOffset + new Vector3( halfW,  halfH, 0));
            lineRenderer.SetPosition(2, worldOffset + new Vector3( halfW, -halfH, 0));
            lineRenderer.SetPosition(3, worldOffset + new Vector3(-halfW, -halfH, 0));
        }
        else if (col is CircleCollider2D circleCol)
        {
            // With non-uniform scale the larger axis sets the radius.
            float scaledRadius = circleCol.radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.y);
            Vector3 worldOffset = transform.TransformPoint(circleCol.offset);
            int segments = lineRenderer.positionCount;
            // With 32 points each step is 11.25 degrees.
            float angleStep = 360f / segments;

            for (int i = 0; i < segments; i++)
            {
                float angle = i * angleStep * Mathf.Deg2Rad;
                Vector3 point = worldOffset + new Vector3(
                    Mathf.Cos(angle) * scaledRadius,
                    Mathf.Sin(angle) * scaledRadius,
                    0
                );
                lineRenderer.SetPosition(i, point);
            }
        }
    }

    void OnDrawGizmos()
    {
        // Looks up the collider itself because gizmos also draw in edit mode, before Start has
        // run.
        Collider2D col = GetComponent<Collider2D>();
        if (col == null || !col.enabled) return;

        Gizmos.color = hitboxColor;

        if (col is BoxCollider2D boxCol)
        {
            Vector2 scaledSize = boxCol.size * (Vector2)transform.lossyScale;
            Gizmos.DrawWireCube(transform.TransformPoint(boxCol.offset), scaledSize);
        }
        else if (col is CircleCollider2D circleCol)
        {
            float scaledRadius = circleCol.radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.y);
            Vector3 worldOffset = transform.TransformPoint(circleCol.offset);
            DrawWireCircle(worldOffset, scaledRadius, 32);
        }
    }

    void DrawWireCircle(Vector3 center, float radius, int segments)
    {
        float angleStep = 360f / segments;
        // Starting at angle zero and running i up to segments ends back on the first point,
        // closing the circle.
        Vector3 lastPoint = center + new Vector3(radius, 0, 0);

        for (int i = 1; i <= segments; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            Vector3 newPoint = center + new Vector3(
                Mathf.Cos(angle) * radius,
                Mathf.Sin(angle) * radius,
                0
            );
            Gizmos.DrawLine(lastPoint, newPoint);
            lastPoint = newPoint;
        }
    }
}
