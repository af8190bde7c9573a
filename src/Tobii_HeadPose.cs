using UnityEngine;

/// <summary>
/// A struct to hold the head pose data.
/// </summary>
public struct Tobii_HeadPose
{
    /// <summary>
    /// Timestamp of the head pose data, in microseconds.
    /// </summary>
    public long TimestampUs;

    /// <summary>
    /// True when the position and all three rotation axes are valid.
    /// </summary>
    public bool IsValid;

    /// <summary>
    /// The head position in millimetres, in the tracker's coordinates.
    /// </summary>
    public Vector3 Position;

    /// <summary>
    /// The head rotation about x, y and z, in radians.
    /// </summary>
    public Vector3 Rotation;
}
