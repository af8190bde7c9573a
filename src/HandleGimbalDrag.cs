/*
 * Turns pointer drags on gimbal handles into changes of the X, Z, Y and pitch sliders held by the
 * attached Main component. Update samples the mouse each frame as display-relative coordinates,
 * and OnPointerDown stores that sample as the baseline. Each drag handler takes the pixel delta
 * since the baseline, scales it, clamps it to the slider's range, writes the slider, calls Main's
 * matching change handler and then moves the baseline to the current sample. OnPointerDown must
 * run before the first drag of a gesture, or the first delta is measured from an old position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent (typeof (Main))]
public class HandleGimbalDrag : MonoBehaviour
{
    private Main main;
    public Transform rotaryCameraOrigin;
    private Vector3 mousePosInScreenCoords;
    private float saveLastMouseX; //x position, in pixels, since last frame
    private float saveLastMouseY; //y position, in pixels, since last frame
    /// <summary>
    /// Yaw, in degrees, that the Z and X drag handlers compare the camera's yaw against to decide
    /// the drag direction.
    /// </summary>
    private float signedAngleOfCameraAtStart = -23f;//-angle between viewAxis and monitorplane
    // Start is called before the first frame update
    void Start()
    {
        main = GetComponent<Main>(); //Slow, but only happens once
    }

    // Update is called once per frame
    void Update()
    {
        mousePosInScreenCoords = Display.RelativeMouseAt(Input.mousePosition);
    }

    public void OnPointerDown(BaseEventData bed) {
        saveLastMouseX = mousePosInScreenCoords.x;
        saveLastMouseY = mousePosInScreenCoords.y;
    }

    public void OnZDrag(BaseEventData bed) {
        float newValue = 0;
        
        
        // Maps eulerAngles.y from 0..360 to -180..180 before comparing. For example, 350 becomes
        // -10, and -10 - (-23) = 13 > 0, so dragging right raises Z.
        if (((rotaryCameraOrigin.eulerAngles.y > 180) ? rotaryCameraOrigin.eulerAngles.y - 360 : rotaryCameraOrigin.eulerAngles.y) - signedAngleOfCameraAtStart > 0)
        {
            newValue = main.sliderZ.value + (mousePosInScreenCoords.x - saveLastMouseX) * 0.5f;
        }
        else {
            newValue = main.sliderZ.value - (mousePosInScreenCoords.x - saveLastMouseX) * 0.5f;
        }
        
        newValue = Mathf.Clamp(newValue, main.sliderZ.minValue, main.sliderZ.maxValue);

        main.sliderZ.value = newValue;
        main.OnZSliderChanged(newValue);
        saveLastMouseX = mousePosInScreenCoords.x;
    }
    public void OnYDrag(BaseEventData bed)
    {
        float newValue = main.sliderY.value + (mousePosInScreenCoords.y - saveLastMouseY) * 0.2f;
        newValue = Mathf.Clamp(newValue, main.sliderY.minValue, main.sliderY.maxValue);

        main.sliderY.value = newValue;
        main.OnYSliderChanged(newValue);
        saveLastMouseY = mousePosInScreenCoords.y;
    }
    public void OnXDrag(BaseEventData bed)
    {
        float newValue = 0;
        float angle = (rotaryCameraOrigin.eulerAngles.y > 180) ? rotaryCameraOrigin.eulerAngles.y - 360 : rotaryCameraOrigin.eulerAngles.y;
        // The X delta keeps its sign while the yaw lies within 90 degrees of the start angle, that
        // is between -113 and 67, and is inverted outside that range.
        if (angle < 90f + signedAngleOfCameraAtStart && angle > -90f+ signedAngleOfCameraAtStart)
        {
            newValue = main.sliderX.value + (mousePosInScreenCoords.x - saveLastMouseX) * 0.5f;
        }
        else
        {
            newValue = main.sliderX.value - (mousePosInScreenCoords.x - saveLastMouseX) * 0.5f;
        }
        newValue = Mathf.Clamp(newValue, main.sliderX.minValue, main.sliderX.maxValue);

        main.sliderX.value = newValue;
        main.OnXSliderChanged(newValue);
        saveLastMouseX = mousePosInScreenCoords.x;
    }
    public void OnPitchDrag(BaseEventData bed)
    {
        // The delta is last minus current, so moving the mouse up (larger y) lowers pitch.
        float newValue = main.sliderPitch.value + (saveLastMouseY - mousePosInScreenCoords.y) * 0.5f;
        newValue = Mathf.Clamp(newValue, main.sliderPitch.minValue, main.sliderPitch.maxValue);

        main.sliderPitch.value = newValue;
        main.OnPitchSliderChanged(newValue);
        saveLastMouseY = mousePosInScreenCoords.y;
    }

}
