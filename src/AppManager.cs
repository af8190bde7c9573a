using UnityEngine;
using Tobii.XR;
using Tobii.StreamEngine;
using UnityEngine.SceneManagement;

public class AppManager : MonoBehaviour
{
    private StreamEngineDeviceSingleton streamEngineDevice;

    public Transform unfilteredHead, filteredHead;
    public FilterTestVector3 filterTestVector3;

    public Transform trackerAbsentCanvas;
    public Transform invalidlicenseCanvas;

    private bool useGazeOrigin = false;

    public float saveLastGoodDistBetweenEyes;

    private void Start()
    {
        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;

        string licErrors = StreamEngineDeviceSingleton.CheckLicense();
        // A non-empty result shows the licence canvas with that text; the tracker connection is
        // checked only when there is no licence error.
        if (licErrors != "")
        {
            invalidlicenseCanvas.gameObject.SetActive(true);
            invalidlicenseCanvas.GetComponent<InvalidLicenseWarningCanvasHandler>().UpdateErrorText(licErrors);
        }
        else
        {
            if (!streamEngineDevice.IsConnected)
                trackerAbsentCanvas.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (useGazeOrigin)
            HandleGazeOrigin();
        else
            HandleHeadPose();

        //Quit application if escape pressed
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    private void HandleGazeOrigin()
    {
        Tobii_GazeOrigin gazeOrigin = streamEngineDevice.GazeOrigin;

        if (!IsUserPresent())
            return;

        if (!gazeOrigin.IsValid)
            return;

        // Microseconds to seconds. When there is no user or no valid sample, the timestamp is left
        // unchanged, so the filter sees a zero interval and does not step.
        filterTestVector3.timeStamp = gazeOrigin.TimestampUs / 1000000.0;

        // Millimetres to metres, with Z negated to flip the tracker's depth axis into Unity's.
        // Example: (10, -20, 600) mm becomes (0.01, -0.02, -0.6).
        Vector3 gazeOriginV3 = new Vector3(gazeOrigin.Position.x / 1000, gazeOrigin.Position.y / 1000, -gazeOrigin.Position.z / 1000);

        unfilteredHead.localPosition = gazeOriginV3;

    }

    private bool IsUserPresent()
    {
        return streamEngineDevice.UserStatus == Tobii.StreamEngine.tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT;

    }

    private void HandleHeadPose()
    {

        Tobii_HeadPose headPose = streamEngineDevice.HeadPose;

        if (!IsUserPresent())
            return;

        if (!headPose.IsValid)
            return;

        filterTestVector3.timeStamp = headPose.TimestampUs / 1000000.0;

        Vector3 rotation = headPose.Rotation;
        // Radians to degrees; X is negated along with the Z position flip.
        Quaternion headRotation = Quaternion.Euler(new Vector3(-rotation.x * Mathf.Rad2Deg, rotation.y * Mathf.Rad2Deg, rotation.z * Mathf.Rad2Deg));
        unfilteredHead.rotation = headRotation;

        Vector3 headPoseV3 = new Vector3(headPose.Position.x/1000, headPose.Position.y/1000, -headPose.Position.z/1000);

        unfilteredHead.localPosition = headPoseV3;

    }

    private void Handle3DRenderingEyePos()
    {

        Tobii_UserPositionGuide userPositionGuide = streamEngineDevice.UserPositionGuide;

        Vector3 leftPos = new Vector3(userPositionGuide.LeftPosition.x / 1000, userPositionGuide.LeftPosition.y / 1000, -userPositionGuide.LeftPosition.z / 1000);
        Vector3 rightPos = new Vector3(userPositionGuide.RightPosition.x / 1000, userPositionGuide.RightPosition.y / 1000, -userPositionGuide.RightPosition.z / 1000);

        filterTestVector3.timeStamp = userPositionGuide.TimestampUs / 1000000.0;

        // If we have both eyes data, use them.
        if (userPositionGuide.IsLeftValid && userPositionGuide.IsRightValid)
        {
            // This is kept as the offset used to rebuild a lost eye. Until a frame with both eyes
            // valid arrives, it holds the inspector value.
            saveLastGoodDistBetweenEyes = Vector3.Distance(leftPos, rightPos);
        }
        // If we only have left eye data, fall back to that.
        else if (userPositionGuide.IsLeftValid)
        {
            // We then set right eye as left eye has moved the same direction
            rightPos = new Vector3(leftPos.x + saveLastGoodDistBetweenEyes, leftPos.y, leftPos.z);
            Debug.Log("Right Eye INVALID");
        }
        // If we only have right eye data, fall back to that.
        else if (userPositionGuide.IsRightValid)
        {
            // We then set left eye as right eye has moved the same direction
            leftPos = new Vector3(rightPos.x - saveLastGoodDistBetweenEyes, rightPos.y, rightPos.z);
            Debug.Log("Left Eye INVALID");
        }
        // We don't have any usable eye tracking data. Default to no update and return.
        else
        {

            Debug.Log("Both Eyes INVALID");

            // We simply return as we don't have any data.
            return;
        }

        // The head is placed midway between the eyes.
        unfilteredHead.localPosition = (leftPos + rightPos) / 2;

	}


    //***
    //*** Called by: INVALID LICENSE RETRY Button ***
    //***

    public void OnRetryButtonPressed()
    {
        // Reloading the scene runs Start again, repeating the licence and connection checks.
        streamEngineDevice.OnEnable();
        SceneManager.LoadScene("DisplaySetupTool");
    }
}
