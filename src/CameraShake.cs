using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes Camera.main for a moment and puts it back where it was.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; }

    private Coroutine shakeRoutine;
    private Transform shakenCamera;
    private Vector3 restPosition;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void Shake(float duration, float intensity)
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        // A shake that starts during another keeps the first rest position, not a shaken one.
        if (shakeRoutine != null) StopCoroutine(shakeRoutine);
        else restPosition = cam.transform.localPosition;
        shakenCamera = cam.transform;
        shakeRoutine = StartCoroutine(ShakeRoutine(duration, intensity));
    }

    public void ShakeOnPlayerHit()
    {
        Shake(0.3f, 0.15f);
    }

    private IEnumerator ShakeRoutine(float duration, float intensity)
    {
        // Unscaled time, so a shake still ends when time is stopped by a pause or dialogue.
        for (float t = 0f; t < duration && shakenCamera != null; t += Time.unscaledDeltaTime)
        {
            shakenCamera.localPosition = restPosition + (Vector3)(UnityEngine.Random.insideUnitCircle * intensity);
            yield return null;
        }
        if (shakenCamera != null) shakenCamera.localPosition = restPosition;
        shakeRoutine = null;
    }

    private void OnDestroy()
    {
        if (Instance != this) return;
        if (shakeRoutine != null && shakenCamera != null) shakenCamera.localPosition = restPosition;
        Instance = null;
    }
}
