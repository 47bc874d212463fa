/*
 * Applies a full-screen distortion shader on the attached camera across horizontal bands that
 * other objects register against their transforms. Each rendered frame, OnRenderImage drops bands
 * whose transforms were destroyed, converts up to 16 bands from world units to viewport
 * coordinates and passes them as float arrays to the material before blitting. With no material or
 * no bands the image is copied through unchanged. A static Instance gives registrants access; it
 * is set in Awake and cleared on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class ShockwaveEffect : MonoBehaviour
{
    public static ShockwaveEffect Instance { get; private set; }

    public struct ShockwaveBand
    {
        public Transform transform;
        public float worldHalfHeight;
        public float worldLeft;
        public float worldRight;
    }

    private List<ShockwaveBand> bands = new List<ShockwaveBand>();
    private Material mat;
    private Camera cam;

    private void Awake()
    {
        // The most recent Awake wins; OnDestroy clears Instance only if it still points here.
        Instance = this;
        cam = GetComponent<Camera>();
        LoadShader();
    }

    private void LoadShader()
    {
        // Resources is tried first, then Shader.Find by name; an unsupported shader is treated the
        // same as a missing one and leaves mat null.
        Shader shader = Resources.Load<Shader>("ShockwaveScreen");
        if (shader == null)
            shader = Shader.Find("Hidden/ShockwaveScreen");

        if (shader != null && shader.isSupported)
        {
            mat = new Material(shader);
            mat.SetFloat("_DistortStrength", 0.08f);
            mat.SetFloat("_WaveFreq",         40f);
            Debug.Log("ShockwaveEffect: Shader loaded successfully");
        }
        else
        {
            Debug.LogWarning("ShockwaveEffect: Shader not found or not supported!");
        }
    }

    /// <summary>
    /// Register a wave band originating at the given transform.
    /// halfHeight – world-space half-height of the distorted zone.
    /// left / right – horizontal world extents.
    /// </summary>
    public void RegisterBand(Transform t, float halfHeight, float left, float right)
    {
        // Bands are stored by value, so the extents cannot be changed after registration except by
        // unregistering and registering again.
        bands.Add(new ShockwaveBand
        {
            transform      = t,
            worldHalfHeight = halfHeight,
            worldLeft       = left,
            worldRight      = right,
        });
    }

    public void UnregisterBand(Transform t)
    {
        // Removes every band for t, including duplicates, and also prunes bands whose transforms
        // were destroyed.
        bands.RemoveAll(b => b.transform == t || b.transform == null);
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // A failed load is retried on every rendered frame.
        if (mat == null) LoadShader();

        // Prune destroyed transforms.
        bands.RemoveAll(b => b.transform == null);

        if (mat == null || bands.Count == 0)
        {
            Graphics.Blit(src, dest);
            return;
        }

        // Bands past the sixteenth are kept in the list but not drawn until earlier ones are
        // removed.
        int count = Mathf.Min(bands.Count, 16);

        // The arrays are always length 16 because Unity fixes a material array's size the first
        // time it is set.
        float[] ys = new float[16], hs = new float[16];
        float[] ls = new float[16], rs = new float[16];

        for (int i = 0; i < count; i++)
        {
            ShockwaveBand b = bands[i];

            Vector3 centerVP    = cam.WorldToViewportPoint(b.transform.position);
            Vector3 topVP       = cam.WorldToViewportPoint(b.transform.position + Vector3.up * b.worldHalfHeight);
            // Left and right are taken at the band's current height, so only their x viewport
            // values are used.
            Vector3 leftVP      = cam.WorldToViewportPoint(new Vector3(b.worldLeft,  b.transform.position.y));
            Vector3 rightVP     = cam.WorldToViewportPoint(new Vector3(b.worldRight, b.transform.position.y));

            ys[i] = centerVP.y;
            // The half-height becomes a viewport distance; on a camera 10 world units tall, a
            // half-height of 1 gives 0.1.
            hs[i] = Mathf.Abs(topVP.y - centerVP.y);
            ls[i] = leftVP.x;
            rs[i] = rightVP.x;
        }

        mat.SetInt  ("_BandCount",  count);
        mat.SetFloatArray("_BandY",     ys);
        mat.SetFloatArray("_BandH",     hs);
        mat.SetFloatArray("_BandLeft",  ls);
        mat.SetFloatArray("_BandRight", rs);
        mat.SetFloat("_Time1", Time.time);

        Graphics.Blit(src, dest, mat);
    }

    private void OnDestroy()
    {
        if (mat != null) Destroy(mat);
        if (Instance == this) Instance = null;
    }
}
