using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponWieldMod;

/// <summary>
/// While ZoomKey is held, the game camera's field of view is ZoomFov. On release the camera gets back the
/// field of view it had.
/// </summary>
internal sealed class Zoom : MonoBehaviour
{
    private Camera zoomed;
    private float normalFov;

    private void Update()
    {
        Key key = WieldConfig.ZoomKey.Value;
        Camera cam = ScreenSpace.GameCamera();
        // A key of None turns zoom off completely.
        bool held = key != Key.None && Keyboard.current != null && Keyboard.current[key].isPressed && cam;
        if (zoomed && (!held || zoomed != cam))
        {
            zoomed.fieldOfView = normalFov;
            zoomed = null;
        }
        if (!held) return;
        if (!zoomed)
        {
            zoomed = cam;
            normalFov = cam.fieldOfView;
        }
        cam.fieldOfView = WieldConfig.ZoomFov.Value;
    }
}
