/*
 * Init must run first: until it sets the Image, each hover and click handler returns at once.
 * Hover and exit switch colour and scale directly, while a click plays the shared click sound and
 * restarts the Pulse coroutine, which eases the scale back from the pressed size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The kiosk sprite of the upgrade shop: it grows and brightens on hover and pulses with a click
/// sound when clicked. The shop runs with time stopped, so the animation uses unscaled time.
/// </summary>
public class KioskCreditButton : MonoBehaviour
{
    private const string KioskPath = "ShootingTextures/upgrade/kiosk";
    private const float HoverScale = 1.08f;
    private const float PressScale = 0.94f;
    private static readonly Color IdleColor = new Color(0.85f, 0.85f, 0.85f, 1f);

    private Image kiosk;
    private RectTransform kioskRT;
    private bool hovered;
    private Coroutine pulse;

    public void Init(Image kioskSprite)
    {
        kiosk = kioskSprite;
        kioskRT = kiosk.GetComponent<RectTransform>();
        kiosk.sprite = Resources.Load<Sprite>(KioskPath);
        kiosk.color = IdleColor;
    }

    public void OnHoverEnter()
    {
        if (kiosk == null) return;
        hovered = true;
        kiosk.color = Color.white;
        kioskRT.localScale = Vector3.one * HoverScale;
    }

    public void OnHoverExit()
    {
        if (kiosk == null) return;
        hovered = false;
        kiosk.color = IdleColor;
        kioskRT.localScale = Vector3.one;
    }

    public void OnClick()
    {
        if (kiosk == null) return;
        UISound.PlayClick();
        Debug.Log("[KioskCreditButton] Clicked");
        // Stopping the running pulse keeps two coroutines from writing the scale at once, so a
        // quick second click restarts from 0.94.
        if (pulse != null) StopCoroutine(pulse);
        pulse = StartCoroutine(Pulse());
    }

    IEnumerator Pulse()
    {
        const float duration = 0.15f;
        float from = PressScale;
        float to = hovered ? HoverScale : 1f;
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            // Halfway through while hovered, t/duration is 0.5, so the scale is Lerp(0.94, 1.08,
            // 0.5) = 1.01.
            kioskRT.localScale = Vector3.one * Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        // Reads hovered again, so leaving the kiosk mid-pulse still ends at 1, not 1.08.
        kioskRT.localScale = Vector3.one * (hovered ? HoverScale : 1f);
        pulse = null;
    }
}
