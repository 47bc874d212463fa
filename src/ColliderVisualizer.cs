/*
 * Draws wireframe outlines of the player's box collider and every active player and enemy bullet's
 * circle collider, in world space, over the camera image. F5 flips showColliders in Update, and
 * the render callbacks check it each frame before calling DrawAllColliders. DrawAllColliders sets
 * up the shared line material and GL matrix once, then hands each collider to DrawBox or
 * DrawCircle, which emit line pairs in the XY plane. The material is created lazily on first draw
 * and destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Debug helper to visualize all colliders in the scene.
/// Attach to the main camera to see colliders drawn as wireframes.
/// Toggle with F5 key.
/// </summary>
public class ColliderVisualizer : MonoBehaviour
{
    /// <summary>
    /// Single active instance; set by the first Awake and cleared in OnDestroy only if it still
    /// points here.
    /// </summary>
    public static ColliderVisualizer Instance { get; private set; }

    [Header("Settings")]
    public bool showColliders = false; // Toggle off by default, enable via code or shortcut
    
    [Header("Colors")]
    public Color playerColor = new Color(0, 1, 0, 0.8f);
    public Color playerBulletColor = new Color(0, 0.8f, 1, 0.6f);
    public Color enemyBulletColor = new Color(1, 0.3f, 0.3f, 0.6f);
    
    [Header("Line Settings")]
    public int circleSegments = 24;
    
    private Material lineMaterial;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second copy destroys the whole GameObject it sits on, not just this component.
            Destroy(gameObject);
            return;
        }
    }

    private void Update()
    {
        // Toggle visualization with F5
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.f5Key.wasPressedThisFrame)
        {
            showColliders = !showColliders;
            Debug.Log("Collider visualization: " + (showColliders ? "ON" : "OFF"));
        }
    }

    /// <summary>
    /// Built-in pipeline callback that runs only for the camera this component is attached to.
    /// </summary>
    private void OnPostRender()
    {
        if (!showColliders) return;
        DrawAllColliders();
    }

    private void OnRenderObject()
    {
        if (!showColliders) return;
        // Scene-view and secondary cameras also trigger OnRenderObject, so they are skipped here.
        if (Camera.current != Camera.main) return; // Only draw for main camera
        DrawAllColliders();
    }

    private void DrawAllColliders()
    {
        CreateLineMaterial();
        // The pass must be set before GL.Begin so the lines use the material's alpha blending.
        lineMaterial.SetPass(0);
        
        GL.PushMatrix();
        // An identity model matrix makes the vertices below world coordinates, which the active
        // camera's view and projection then transform; PopMatrix restores the previous matrix.
        GL.MultMatrix(Matrix4x4.identity);
        
        // Draw player collider
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            BoxCollider2D col = player.GetComponent<BoxCollider2D>();
            if (col != null && col.enabled)
            {
                DrawBox(player.transform.position, col.size, col.offset, playerColor);
            }
        }
        
        // Draw all player bullets
        GameObject[] playerBullets = GameObject.FindGameObjectsWithTag("PlayerBullet");
        foreach (GameObject bullet in playerBullets)
        {
            if (!bullet.activeInHierarchy) continue;
            
            CircleCollider2D col = bullet.GetComponent<CircleCollider2D>();
            if (col != null && col.enabled)
            {
                DrawCircle(bullet.transform.position, col.radius, playerBulletColor);
            }
        }
        
        // Draw all enemy bullets
        if (EnemyManager.Instance != null)
        {
            // The bullet list comes from the EnemyManager singleton rather than a tag search; null
            // entries are skipped below.
            EnemyBullet[] enemyBullets = EnemyManager.Instance.GetActiveBullets().ToArray();
            foreach (EnemyBullet bullet in enemyBullets)
            {
                if (bullet == null || !bullet.gameObject.activeInHierarchy) continue;
                
                CircleCollider2D col = bullet.GetComponent<CircleCollider2D>();
                if (col != null && col.enabled)
                {
                    DrawCircle(bullet.transform.position, col.radius, enemyBulletColor);
                }
            }
        }
        
        GL.PopMatrix();
    }

    /// <summary>
    /// Approximates the circle as circleSegments chords; with 24 segments angleStep is 15°, so
    /// segment 0 runs from 0° to 15° and segment 23 ends at 360°, closing the loop. With 0 segments
    /// the loop never runs and nothing is drawn.
    /// </summary>
    private void DrawCircle(Vector3 center, float radius, Color color)
    {
        // GL.LINES takes vertices in pairs, so each chord emits both of its endpoints.
        GL.Begin(GL.LINES);
        GL.Color(color);
        
        float angleStep = 360f / circleSegments;
        
        for (int i = 0; i < circleSegments; i++)
        {
            float angle1 = Mathf.Deg2Rad * (i * angleStep);
            float angle2 = Mathf.Deg2Rad * ((i + 1) * angleStep);
            
            Vector3 p1 = center + new Vector3(Mathf.Cos(angle1) * radius, Mathf.Sin(angle1) * radius, 0);
            Vector3 p2 = center + new Vector3(Mathf.Cos(angle2) * radius, Mathf.Sin(angle2) * radius, 0);
            
            GL.Vertex3(p1.x, p1.y, p1.z);
            GL.Vertex3(p2.x, p2.y, p2.z);
        }
        
        GL.End();
    }

    private void DrawBox(Vector3 center, Vector2 size, Vector2 offset, Color color)
    {
        GL.Begin(GL.LINES);
        GL.Color(color);
        
        // Only the transform position and collider offset are used; corners are center ± half of
        // size, so size (1, 2) gives corners 0.5 across and 1 up or down from the center.
        Vector3 worldCenter = center + new Vector3(offset.x, offset.y, 0);
        float halfW = size.x / 2f;
        float halfH = size.y / 2f;
        
        // Corners
        Vector3 tl = worldCenter + new Vector3(-halfW, halfH, 0);
        Vector3 tr = worldCenter + new Vector3(halfW, halfH, 0);
        Vector3 br = worldCenter + new Vector3(halfW, -halfH, 0);
        Vector3 bl = worldCenter + new Vector3(-halfW, -halfH, 0);
        
        // Top
        GL.Vertex3(tl.x, tl.y, tl.z);
        GL.Vertex3(tr.x, tr.y, tr.z);
        
        // Right
        GL.Vertex3(tr.x, tr.y, tr.z);
        GL.Vertex3(br.x, br.y, br.z);
        
        // Bottom
        GL.Vertex3(br.x, br.y, br.z);
        GL.Vertex3(bl.x, bl.y, bl.z);
        
        // Left
        GL.Vertex3(bl.x, bl.y, bl.z);
        GL.Vertex3(tl.x, tl.y, tl.z);
        
        GL.End();
    }

    private void CreateLineMaterial()
    {
        // Built once and reused by every later draw.
        if (lineMaterial != null) return;
        
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        lineMaterial = new Material(shader);
        // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
        lineMaterial.hideFlags = HideFlags.HideAndDontSave;
        lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        // With depth writes off the lines never hide geometry drawn after them, and culling off
        // keeps them visible from either side.
        lineMaterial.SetInt("_ZWrite", 0);
    }

    private void OnDestroy()
    {
        // The hidden material is never saved or unloaded with the scene.
        if (lineMaterial != null) DestroyImmediate(lineMaterial);
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
