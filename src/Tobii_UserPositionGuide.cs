using UnityEngine;

/// <summary>
/// A struct to hold the user position guide data.
/// </summary>
public struct Tobii_UserPositionGuide
{
    /// <summary>
    /// Timestamp of the user position guide data, in microseconds.
    /// </summary>
    public long TimestampUs;

    /// <summary>
    /// Is the left eye position valid.
    /// </summary>
    public bool IsLeftValid;

    /// <summary>
    /// Is the right eye position valid.
    /// </summary>
    public bool IsRightValid;

    /// <summary>
    /// The normalised position of the left eye.
    /// </summary>
    public Vector3 LeftPosition;

    /// <summary>
    /// The normalised position of the right eye.
    /// </summary>
    public Vector3 RightPosition;
}
