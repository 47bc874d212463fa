/*
 * Loads three textures from a Resources folder at start and wraps each in a centered sprite
 * covering the whole texture. Each sprite gets its own new GameObject at the world origin, layered
 * by sorting order and scaled from the main camera's view height.
 */
using UnityEngine;

/// <summary>
/// Debug utility: displays the background sheets from
/// Resources/ShootingTextures/BGM shop/ stacked at the origin.
/// </summary>
public class SheetDisplayTest : MonoBehaviour
{
    void Start()
    {
        string[] sheetNames = { "sheet 3", "sheet 4", "sheet 5" };
        string folder = "ShootingTextures/BGM shop/";

        Camera cam = Camera.main;
        float viewHeight = cam != null ? cam.orthographicSize * 2f : 10f;
        // Example: orthographicSize 5 gives viewHeight 10, so cellSize = 10 / 6 * 0.95 ≈ 1.58.
        // Without a main camera the height falls back to 10.
        float cellSize  = viewHeight / 6f * 0.95f;
        for (int i = 0; i < sheetNames.Length; i++)
        {
            string path = folder + sheetNames[i];
            Texture2D tex = Resources.Load<Texture2D>(path);
            if (tex == null) { Debug.LogError($"SheetDisplayTest: '{path}' not found"); continue; }

            Sprite sp = Sprite.Create(tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 100f);

            GameObject go = new GameObject(sheetNames[i]);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sp;
            sr.sortingOrder = i; // stacked by sorting order
            go.transform.position   = new Vector3(0, 0, 0);
            go.transform.localScale = new Vector3(cellSize, cellSize, 1f);
        }
    }
}
