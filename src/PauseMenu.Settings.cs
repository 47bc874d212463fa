using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Settings panel input of the pause menu: arrow keys and mouse drags on the volume bars.
/// </summary>
public partial class PauseMenu
{
    private void UpdateSettingsInput(Keyboard kb)
    {
        // The key or click that opened the panel does not also act on it.
        if (settingsInputBlocked)
        {
            settingsInputBlocked = false;
            isDraggingBGMSlider = false;
            isDraggingSFXSlider = false;
            return;
        }

        int dir = 0;
        if (kb.leftArrowKey.wasPressedThisFrame) dir = -1;
        else if (kb.rightArrowKey.wasPressedThisFrame) dir = 1;
        // Steps of 10%, snapped to the grid the percentage text shows.
        if (dir != 0 && kb.shiftKey.isPressed) SetEffectsVolume(Mathf.RoundToInt(currentEffectsVolume * 10f + dir) / 10f);
        else if (dir != 0) SetBGMVolume(Mathf.RoundToInt(currentBGMVolume * 10f + dir) / 10f);

        Mouse mouse = Mouse.current;
        if (mouse == null) return;
        Vector2 pos = mouse.position.ReadValue();
        if (mouse.leftButton.wasPressedThisFrame)
        {
            // Null camera: the pause canvas is ScreenSpaceOverlay.
            isDraggingBGMSlider = bgmSliderBg != null && RectTransformUtility.RectangleContainsScreenPoint(bgmSliderBg, pos, null);
            isDraggingSFXSlider = !isDraggingBGMSlider && sfxSliderBg != null && RectTransformUtility.RectangleContainsScreenPoint(sfxSliderBg, pos, null);
        }
        else if (!mouse.leftButton.isPressed)
        {
            isDraggingBGMSlider = false;
            isDraggingSFXSlider = false;
        }

        if (isDraggingBGMSlider) SetBGMVolume(SliderFraction(bgmSliderBg, pos));
        if (isDraggingSFXSlider) SetEffectsVolume(SliderFraction(sfxSliderBg, pos));
    }

    /// <summary>
    /// Where the pointer lies along the bar, 0 at its left edge and 1 at its right; on an overlay
    /// canvas the world corners are screen pixels.
    /// </summary>
    private static float SliderFraction(RectTransform bar, Vector2 screenPos)
    {
        Vector3[] corners = new Vector3[4];
        bar.GetWorldCorners(corners);
        return Mathf.InverseLerp(corners[0].x, corners[2].x, screenPos.x);
    }
}
