/*
 * Toggles the five pixel-art effect flags on the GlobeDisplay attached to the same object when
 * number keys 1 to 5 are pressed, and logs each new state. It only flips fields; GlobeDisplay's
 * Update pushes them to the material on the next frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(GlobeDisplay))]
public class GlobeTestInput : MonoBehaviour
{
    GlobeDisplay globe;

    void Start()
    {
        globe = GetComponent<GlobeDisplay>();
    }

    void Update()
    {
        if (globe == null) return;
        var kb = Keyboard.current;
        // Keyboard.current is null when no keyboard is present, so there is no input to read.
        if (kb == null) return;

        // Each check is independent, so several keys pressed in the same frame all toggle.
        if (kb.digit1Key.wasPressedThisFrame)
        {
            globe.pixelate = !globe.pixelate;
            Debug.Log("[1] Pixelation: " + (globe.pixelate ? "ON" : "OFF"));
        }
        if (kb.digit2Key.wasPressedThisFrame)
        {
            globe.colorReduce = !globe.colorReduce;
            Debug.Log("[2] Color Reduction: " + (globe.colorReduce ? "ON" : "OFF"));
        }
        if (kb.digit3Key.wasPressedThisFrame)
        {
            globe.celShade = !globe.celShade;
            Debug.Log("[3] Cel Shading: " + (globe.celShade ? "ON" : "OFF"));
        }
        if (kb.digit4Key.wasPressedThisFrame)
        {
            globe.hardEdge = !globe.hardEdge;
            Debug.Log("[4] Hard Edge: " + (globe.hardEdge ? "ON" : "OFF"));
        }
        if (kb.digit5Key.wasPressedThisFrame)
        {
            globe.pointFilter = !globe.pointFilter;
            Debug.Log("[5] Point Filter: " + (globe.pointFilter ? "ON" : "OFF"));
        }
    }
}
