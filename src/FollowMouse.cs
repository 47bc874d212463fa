/*
 * Draws a full-view crosshair at the mouse. Each frame the object moves to the cursor's world
 * position, and two LineRenderers are stretched across the camera's view through that point. Start
 * builds the lines once, each with its own material, and OnDestroy releases them. Setting disabled
 * hides both lines and leaves the object where it is.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FollowMouse : MonoBehaviour
{
    public float zPos = -0.5f;
    public bool disabled = false;
    public Color lineColor = new Color(0.47f, 0.87f, 0.94f, 0.5f);
    public float lineWidth = 0.02f;
    public int lineSortingOrder = 49;

    private LineRenderer hLine;
    private LineRenderer vLine;

    void Start()
    {
        hLine = CreateLine("CrosshairH");
        vLine = CreateLine("CrosshairV");
    }

    void OnDestroy()
    {
        // The lines sit under the parent, so they and their materials go with this object here.
        if (hLine != null) { Destroy(hLine.material); Destroy(hLine.gameObject); }
        if (vLine != null) { Destroy(vLine.material); Destroy(vLine.gameObject); }
    }

    LineRenderer CreateLine(string name)
    {
        GameObject go = new GameObject(name);
        // The lines hang under this object's parent, not under this object, so moving the
        // crosshair doesn't drag them. Because their points are in world space, the parent's
        // transform doesn't shift them either.
        go.transform.SetParent(transform.parent, false);
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.positionCount = 2;
        lr.startWidth = lineWidth;
        lr.endWidth = lineWidth;
        // Each line gets a new material instance; these are the instances OnDestroy destroys.
        lr.material = new Material(Shader.Find("Sprites/Default"));
        lr.startColor = lineColor;
        lr.endColor = lineColor;
        lr.sortingOrder = lineSortingOrder;
        return lr;
    }

    void Update()
    {
        if (disabled)
        {
            if (hLine != null) hLine.enabled = false;
            if (vLine != null) vLine.enabled = false;
            return;
        }

        if (hLine != null) hLine.enabled = true;
        if (vLine != null) vLine.enabled = true;

        Camera cam = Camera.main;
        if (cam == null) return;

        // With no mouse present, the point falls back to the bottom-left corner of the screen.
        Vector2 screenPos = Mouse.current != null
            ? Mouse.current.position.ReadValue()
            : Vector2.zero;
        Vector3 mouseWorld = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0f));
        float mx = mouseWorld.x;
        float my = mouseWorld.y;

        transform.position = new Vector3(mx, my, zPos);

        // View extents come from the orthographic size. A size of 5 with a 16:9 aspect gives halfW
        // of about 8.89, so for a camera at x 0 the horizontal line runs from -8.89 to 8.89.
        float halfH = cam.orthographicSize;
        float halfW = halfH * cam.aspect;
        float camX = cam.transform.position.x;
        float camY = cam.transform.position.y;

        float left = camX - halfW;
        float right = camX + halfW;
        float bottom = camY - halfH;
        float top = camY + halfH;

        hLine.SetPosition(0, new Vector3(left, my, zPos));
        hLine.SetPosition(1, new Vector3(right, my, zPos));

        vLine.SetPosition(0, new Vector3(mx, bottom, zPos));
        vLine.SetPosition(1, new Vector3(mx, top, zPos));
    }
}
