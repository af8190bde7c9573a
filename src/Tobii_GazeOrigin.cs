using UnityEngine;

/// <summary>
/// A struct to hold the gaze origin data.
/// </summary>
public struct Tobii_GazeOrigin
{
    /// <summary>
    /// Timestamp of the gaze origin data, in microseconds.
    /// </summary>
    public long TimestampUs;

    /// <summary>
    /// True when both eyes are valid.
    /// </summary>
    public bool IsValid;

    /// <summary>
    /// The midpoint of both eyes in millimetres, in the tracker's coordinates.
    /// </summary>
    public Vector3 Position;
}
