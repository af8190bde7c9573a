using UnityEngine;

/// <summary>
/// A struct to hold the gaze point data.
/// </summary>
public struct Tobii_GazePoint
{
    /// <summary>
    /// Timemstamp of the gaze point data.
    /// </summary>
    public long Timestamp;

    /// <summary>
    /// Is the this gaze point data considered valiid
    /// </summary>
    public bool IsValid;
    
    /// <summary>
    /// The X and Y coordinates of the gaze point.
    /// </summary>
    public Vector2 Point;

    /// <summary>
    /// The X and Y coordinates of the gaze point on the screen.
    /// </summary>
    public Vector2 ScreenPoint
    {
        get
        {
            Vector2 screenPoint = Point;
            // Point is a fraction of the rendering size, with y measured downward, so y is
            // flipped. On a display 1080 high, y 0.25 gives 810. This needs Camera.main to exist.
            screenPoint.x = screenPoint.x * Display.displays[Camera.main.targetDisplay].renderingWidth;
            screenPoint.y = Display.displays[Camera.main.targetDisplay].renderingHeight - screenPoint.y * Display.displays[Camera.main.targetDisplay].renderingHeight;
            return screenPoint;
        }
    }
}
