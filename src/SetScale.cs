using UnityEngine;

/// <summary>
/// Set the size and scale of the monitor model, its frame and the Tobii logo.
/// </summary>
public class SetScale : MonoBehaviour
{
    /// <summary>
    /// The width of the UI frame around the monitor.
    /// </summary>
    public float frameWidth = 0.02f;
    /// <summary>
    /// The space between the monitor and the UI frame.
    /// </summary>
    public float spaceBetweenMonitors = 0.02f;
    /// <summary>
    /// The transform of the monitor display.
    /// </summary>
    public Transform display;
    /// <summary>
    /// The transform of the monitor display frame.
    /// </summary>
    public Transform displayFrame;
    /// <summary>
    /// The transform of the Tobii logo.
    /// </summary>
    public Transform tobiiLogo;

    /// <summary>
    /// Set the scale of the monitor model.
    /// </summary>
    /// <param name="scale"> The scale of the monitor model. </param>
    public void Set(Vector3 scale)
    {
        // The display is inset by gap plus frame width. For scale.x 0.6 with the defaults it is
        // 0.56 wide, and the frame is 0.58 wide.
        display.localScale = new Vector3(scale.x - spaceBetweenMonitors - frameWidth, scale.y - spaceBetweenMonitors - frameWidth, scale.z);
        display.localPosition = new Vector3(-0.5f * scale.x, -0.5f * scale.y, 0);
        // The frame is made slightly thinner in depth than the display so their surfaces do not
        // coincide.
        displayFrame.localScale = new Vector3(scale.x - spaceBetweenMonitors, scale.y - spaceBetweenMonitors, scale.z * 0.999f);
        displayFrame.localPosition = new Vector3(-0.5f * scale.x, -0.5f * scale.y, 0);
        // The logo is square, half the display height, and flat in z.
        tobiiLogo.localScale = new Vector3(display.localScale.y / 2, display.localScale.y / 2, 0);
        tobiiLogo.localPosition = display.localPosition;
    }

    /// <summary>
    /// Get the scale of the monitor model.
    /// </summary>
    public Vector3 Get()
    {
        // This returns the inset display scale, not the value given to Set. Set(0.6) followed by
        // Get() gives 0.56.
        return display.localScale;
    }
}
