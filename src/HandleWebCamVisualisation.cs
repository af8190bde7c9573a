/*
 * Builds a 3D view of the eye tracker mounted relative to a monitor and lets the user adjust the
 * mount. Start reads the sensor pose, display size and feature points from the device singleton.
 * It places the sensor, gimbal and monitor models, fits the tracker camera textures to the
 * screen's aspect ratio, and copies the gimbal's starting pose into the slider and input field
 * pairs. Each pair then edits one gimbal position or rotation axis, or the display pitch, keeping
 * the other member of the pair in step. OnCommitButtonPressed sends the draggable display corners,
 * expressed in sensor space, back to the device and re-places the feature points.
 */
using UnityEngine;
using UnityEngine.UI;
using Tobii;

public class HandleWebCamVisualisation : MonoBehaviour
{
    private StreamEngineDeviceSingleton streamEngineDevice;
    public AppManager appManager;
    public Transform monitorTransform;
    public Transform monitorFrameTransform;
    public Transform screenVizTransform;
    public Transform screenCenterDataOriginTransform;
    public Transform Gimble, sensor, trackerShassisOriginTransform;

    public MeshRenderer trackerCamMeshRenderer;


    /// <summary>
    /// Scale of the texture region on the tracker camera materials; it is used in the aspect ratio
    /// block in Start.
    /// </summary>
    public float factor = 0.1f;
    /// <summary>
    /// Offset, in parent units, that Start applies to the tracker chassis origin.
    /// </summary>
    public Vector3 GimbleOffset = new Vector3(0f, 0.00016f, 0.01385f);

    public Slider sliderX;
    public InputField inputFieldX;
    public Slider sliderY;
    public InputField inputFieldY;
    public Slider sliderZ;
    public InputField inputFieldZ;
    public Slider sliderYaw;
    public InputField inputFieldYaw;
    public Slider sliderPitch;
    public InputField inputFieldPitch;
    public Slider sliderRoll;
    public InputField inputFieldRoll;

    public Slider sliderDisplayPitch;
    public InputField inputFieldDisplayPitch;

    //References to the shpere data point representations
    public GameObject topleftDataPoint, toprightDataPoint, bottomleftDataPoint;

    public GameObject displayTopLeft, displayTopRight, displayBottomLeft;//The dragabble spheres

    public Transform midbotSphere;


    // Start is called before the first frame update
    void Start()
    {
        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;

        // The sensor model copies the local pose of the transform the device returns, not its
        // world pose.
        Transform dataOriginTransform = streamEngineDevice.GetSensorOriginTransformInMetersFromTrackerOrigin();

        sensor.localRotation = dataOriginTransform.localRotation;
        sensor.localPosition = dataOriginTransform.localPosition;

        //Move any object effected by the sliders to be in the correct place
        trackerShassisOriginTransform.localPosition = Vector3.zero + GimbleOffset;

        streamEngineDevice.PlaceTrackerFeaturePoints(topleftDataPoint, toprightDataPoint, bottomleftDataPoint);


        // The bottom-middle point combines the mean x of the two top points with the bottom-left
        // point's y and z. For example, top x values of -0.25 and 0.25 give x = 0.
        float dataPointXAvg = (topleftDataPoint.transform.localPosition.x + toprightDataPoint.transform.localPosition.x) / 2;
        Vector3 midbotSpherePosition = new Vector3(dataPointXAvg, bottomleftDataPoint.transform.localPosition.y, bottomleftDataPoint.transform.localPosition.z);
        midbotSphere.localPosition = midbotSpherePosition;

        // The world-space offset from that point to the sensor is assigned as the gimbal's local
        // position.
        Gimble.localPosition = sensor.position - midbotSphere.position;

        //Place update the monitor representation
        Vector2 displayArea = streamEngineDevice.GetDisplayAreaInMeters();
        streamEngineDevice.GetTrackerAngleFromTracker();

        float displayX = displayArea.x;
        float displayY = displayArea.y;

        // The monitor model is scaled to the display's width and height in meters and keeps its
        // depth. The frame is 0.01 wider and taller and 0.002 shallower.
        monitorTransform.localScale = new Vector3(displayX, displayY, monitorTransform.localScale.z);
        monitorFrameTransform.localScale = monitorTransform.localScale + new Vector3(0.01f, 0.01f, -0.002f);
        // Moves the monitor down by half its height and along +z by half its depth, so with a
        // centred mesh its top edge sits at the parent's origin.
        monitorTransform.localPosition = new Vector3(0, -displayY / 2, monitorTransform.localScale.z / 2);
        monitorFrameTransform.localPosition = monitorTransform.localPosition;

        //Update the monitor center transform so the points dont follow the monitor
        screenCenterDataOriginTransform.position = monitorTransform.position;
        screenCenterDataOriginTransform.rotation = monitorTransform.rotation;

        float screensAspectRatio = displayX / displayY;


        // Materials at indexes 2 and 3 are used, so the renderer needs at least four. In
        // landscape, for example 16:9 with factor 0.1, material 2 gets scale (0.178, 0.1) and
        // offset (0.411, 0.45), which centres the region in UV space. Material 3 gets half that
        // scale, (0.089, 0.05), recentred at (0.456, 0.475).
        if (screensAspectRatio > 1f)//width is greater than height (like 16:9)
        {
            trackerCamMeshRenderer.materials[2].mainTextureScale = new Vector2(screensAspectRatio * factor, 1 * factor);
            trackerCamMeshRenderer.materials[3].mainTextureScale = trackerCamMeshRenderer.materials[2].mainTextureScale /2f;
            trackerCamMeshRenderer.materials[2].mainTextureOffset = new Vector2((1f-screensAspectRatio * factor)/2, (1f-factor) / 2);
            trackerCamMeshRenderer.materials[3].mainTextureOffset = new Vector2((1f-trackerCamMeshRenderer.materials[3].mainTextureScale.x) / 2, (1f-trackerCamMeshRenderer.materials[3].mainTextureScale.y) / 2);
        } else
        {
            // For portrait or square screens, the ratio is inverted to height over width, and both
            // materials share one scale and one centred offset. For example, 9:16 gives scale
            // (0.1, 0.178) and offset (0.45, 0.411).
            screensAspectRatio = displayY / displayX;
            trackerCamMeshRenderer.materials[2].mainTextureScale = trackerCamMeshRenderer.materials[3].mainTextureScale = new Vector2(1 * factor, screensAspectRatio * factor);
            trackerCamMeshRenderer.materials[2].mainTextureOffset = trackerCamMeshRenderer.materials[3].mainTextureOffset = new Vector2((1f - factor) / 2, (1f - screensAspectRatio * factor) / 2);
        }


        //Update the sliders and input fields to match data
        inputFieldX.text = Gimble.localPosition.x.ToString();
        // Slider and field start values come from the gimbal's local pose. localEulerAngles
        // reports 0..360, so a pitch of -10 shows as 350, and a Slider clamps any value outside
        // its range.
        inputFieldPitch.text = Gimble.localEulerAngles.x.ToString();
        sliderX.value = Gimble.localPosition.x;
        sliderPitch.value = Gimble.localEulerAngles.x;

        inputFieldY.text = Gimble.localPosition.y.ToString();
        inputFieldYaw.text = Gimble.localEulerAngles.y.ToString();
        sliderY.value = Gimble.localPosition.y;
        sliderYaw.value = Gimble.localEulerAngles.y;

        inputFieldZ.text = Gimble.localPosition.z.ToString();
        inputFieldRoll.text = Gimble.localEulerAngles.z.ToString();
        sliderZ.value = Gimble.localPosition.z;
        sliderRoll.value = Gimble.localEulerAngles.z;

        // Display pitch is read from this component's own transform.
        sliderDisplayPitch.value = transform.localEulerAngles.x;
        inputFieldDisplayPitch.text = transform.localEulerAngles.x.ToString();



    }

    // Update is called once per frame
    void Update()
    {
    }

    private void UpdateSensorOriginPosition()
    {
    }

    public void OnXSliderChanged(float val)
    {
        // The focus test splits the pair's two directions: the slider handler acts only while the
        // field is not being edited, and the field handler only while it is. If the field's change
        // event calls OnXInputFieldChanged, writing its text here doesn't loop back. If the
        // slider's event calls this method, a value typed in the field isn't overwritten by the
        // slider update it causes. The same pattern repeats for every pair below.
        if (!inputFieldX.isFocused)
        {
            inputFieldX.text = val.ToString();
            Gimble.localPosition = new Vector3(val, Gimble.localPosition.y, Gimble.localPosition.z);
            UpdateSensorOriginPosition();
        }
    }
    public void OnXInputFieldChanged(string val)
    {
        if (inputFieldX.isFocused)
        {
            // float.Parse throws on text that is not a number, such as an empty field or a lone
            // minus sign while typing. It reads the decimal separator from the current culture.
            sliderX.value = float.Parse(val);
            Gimble.localPosition = new Vector3(float.Parse(val), Gimble.localPosition.y, Gimble.localPosition.z);
            UpdateSensorOriginPosition();
        }
    }

    public void OnYSliderChanged(float val)
    {
        if (!inputFieldY.isFocused)
        {
            inputFieldY.text = val.ToString();
            Gimble.localPosition = new Vector3(Gimble.localPosition.x, val, Gimble.localPosition.z);
            UpdateSensorOriginPosition();
        }
    }
    public void OnYInputFieldChanged(string val)
    {
        if (inputFieldY.isFocused)
        {
            sliderY.value = float.Parse(val);
            Gimble.localPosition = new Vector3(Gimble.localPosition.x, float.Parse(val), Gimble.localPosition.z);
            UpdateSensorOriginPosition();
        }
    }


    public void OnZSliderChanged(float val)
    {
        if (!inputFieldZ.isFocused)
        {
            inputFieldZ.text = val.ToString();
            Gimble.localPosition = new Vector3(Gimble.localPosition.x, Gimble.localPosition.y, val);
            UpdateSensorOriginPosition();
        }
    }
    public void OnZInputFieldChanged(string val)
    {
        if (inputFieldZ.isFocused)
        {
            sliderZ.value = float.Parse(val);
            Gimble.localPosition = new Vector3(Gimble.localPosition.x, Gimble.localPosition.y, float.Parse(val));
            UpdateSensorOriginPosition();
        }
    }


    //Set yaw
    public void OnYawSliderChanged(float val)
    {
        if (!inputFieldYaw.isFocused)
        {
            inputFieldYaw.text = val.ToString();
            // The rotation is rebuilt from the current localEulerAngles with one axis replaced.
            // Unity may report an equivalent Euler triple, so the other two values can come back
            // different from what their sliders show.
            Gimble.localRotation = Quaternion.Euler(Gimble.localEulerAngles.x, val, Gimble.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }
    public void OnYawInputFieldChanged(string val)
    {
        if (inputFieldYaw.isFocused)
        {
            sliderYaw.value = float.Parse(val);
            Gimble.localRotation = Quaternion.Euler(Gimble.localEulerAngles.x, float.Parse(val), Gimble.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }

    //set pitch
    public void OnPitchSliderChanged(float val)
    {
        if (!inputFieldPitch.isFocused)
        {
            inputFieldPitch.text = val.ToString();
            Gimble.localRotation = Quaternion.Euler(val, Gimble.localEulerAngles.y, Gimble.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }
    public void OnPitchInputFieldChanged(string val)
    {
        if (inputFieldPitch.isFocused)
        {
            sliderPitch.value = float.Parse(val);
            Gimble.localRotation = Quaternion.Euler(float.Parse(val), Gimble.localEulerAngles.y, Gimble.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }

    //set roll
    public void OnRollSliderChanged(float val)
    {
        if (!inputFieldRoll.isFocused)
        {
            inputFieldRoll.text = val.ToString();
            Gimble.localRotation = Quaternion.Euler(Gimble.localEulerAngles.x, Gimble.localEulerAngles.y, val);
            UpdateSensorOriginPosition();
        }
    }
    public void OnRollInputFieldChanged(string val)
    {
        if (inputFieldRoll.isFocused)
        {
            sliderRoll.value = float.Parse(val);
            Gimble.localRotation = Quaternion.Euler(Gimble.localEulerAngles.x, Gimble.localEulerAngles.y, float.Parse(val));
            UpdateSensorOriginPosition();
        }
    }

    //set display pitch
    public void OnDisplayPitchSliderChanged(float val)
    {
        if (!inputFieldDisplayPitch.isFocused)
        {
            inputFieldDisplayPitch.text = val.ToString();
            // Only pitch comes from the slider; yaw and roll are taken from this component's
            // transform, not from screenVizTransform.
            screenVizTransform.localRotation = Quaternion.Euler(val, transform.localEulerAngles.y, transform.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }
    public void OnDisplayPitchInputFieldChanged(string val)
    {
        if (inputFieldDisplayPitch.isFocused)
        {
            sliderDisplayPitch.value = float.Parse(val);
            screenVizTransform.localRotation = Quaternion.Euler(float.Parse(val), transform.localEulerAngles.y, transform.localEulerAngles.z);
            UpdateSensorOriginPosition();
        }
    }

    public void OnCommitButtonPressed()
    {
        //Context! The display transform is calculated relative to the sensor, so the display points are temporarily moved under the sensor transform.

        //Temporarily reparent the display points to the sensor
        Transform displayOldParent = displayTopLeft.transform.parent;
        // Assigning parent keeps each point's world position, so its localPosition afterwards is
        // that position in the sensor's space.
        displayTopLeft.transform.parent = sensor.transform;
        displayTopRight.transform.parent = sensor.transform;
        displayBottomLeft.transform.parent = sensor.transform;


        //Get and update the screen transformations based on sphere location
        streamEngineDevice.ApplyDisplaySettings(new ReferenceBool(false), displayTopLeft.transform.localPosition, displayTopRight.transform.localPosition, displayBottomLeft.transform.localPosition);

        // All three points are restored to the top-left point's former parent.
        displayTopLeft.transform.parent = displayOldParent;
        displayTopRight.transform.parent = displayOldParent;
        displayBottomLeft.transform.parent = displayOldParent;

        // Re-places the data points from the device after the new display settings are applied.
        streamEngineDevice.PlaceTrackerFeaturePoints(topleftDataPoint, toprightDataPoint, bottomleftDataPoint);
    }

}
