using UnityEngine;

/// <summary>
/// Runs the gaze calibration scene on the display chosen in Main. While stimulus placement is on,
/// a left click places the stimulus at the clicked point.
/// </summary>
public class CalibrationManager : MonoBehaviour
{
    public Tobii.StimulusPoint stimulusPoint;

    private bool stimuliPlacementEnabled = true;

    void Start()
    {
        // Main stores the display of its camera before it loads this scene.
        Camera.main.targetDisplay = PlayerPrefs.GetInt("targetDisplay", 0);
    }

    void Update()
    {
        if (stimuliPlacementEnabled && Input.GetMouseButtonDown(0))
        {
            // The stimulus keeps its distance from the camera and moves under the mouse.
            Camera cam = Camera.main;
            float distance = cam.WorldToScreenPoint(stimulusPoint.transform.position).z;
            stimulusPoint.transform.position = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance));
        }
    }

    public void EnableStimuliPlacement(bool enable)
    {
        stimuliPlacementEnabled = enable;
    }
}
