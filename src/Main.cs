/*
 * Runs a Unity setup screen for an eye tracker that is reached through a Stream Engine device
 * singleton. Start waits for the device to connect. Fetch then reads the sensor origin, the
 * mounting position, the tracker angle and the display area into a hierarchy of transforms, and
 * SetupUIFields copies those values into the sliders and text fields. The slider and input
 * handlers only set target values: gimbalLocalPosition, gimbalPitch and monitorDimensionsInMeters.
 * Each frame, Update damps the scene toward those targets and, while anything moves, UpdateModel
 * sends the new display corners back to the device. Sliders hold centimetres, text fields hold
 * centimetres or inches, and transforms hold metres.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Tobii.StreamEngine;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start before the connection wait, so every method that calls the device assumes
    /// Start has got past that loop.
    /// </summary>
    private StreamEngineDeviceSingleton streamEngineDevice;

    /// <summary>
    /// Fetch re-parents this under gimbal so it follows the edited position and pitch; its mesh is
    /// hidden when a specialised model is shown instead.
    /// </summary>
    public Transform tracker;
    /// <summary>
    /// Takes the device's sensor-origin pose; UpdateModel temporarily parents the display corners
    /// under it so their local positions are in sensor space.
    /// </summary>
    public Transform sensor;
    public GameObject nexusCam;
    public GameObject tracker6;

    public Transform displayCornersOrigin;
    /// <summary>
    /// Carries the tracker's position and pitch relative to displayOrigin; Update moves it toward
    /// gimbalLocalPosition and gimbalPitch.
    /// </summary>
    public Transform gimbal;
    /// <summary>
    /// These three are placed by PlaceTrackerFeaturePoints; Fetch reads their local positions to
    /// find the bottom centre of the display area.
    /// </summary>
    public GameObject topleftDataPoint;
    public GameObject toprightDataPoint;
    public GameObject bottomleftDataPoint;
    /// <summary>
    /// Display corner objects whose positions relative to sensor are passed to ApplyDisplaySettings
    /// in UpdateModel.
    /// </summary>
    public GameObject displayTopLeft;
    public GameObject displayTopRight;
    public GameObject displayBottomLeft;

    /// <summary>
    /// Set in Fetch to the bottom-centre point of the display area in data-point space.
    /// </summary>
    public Transform midbotSphere;
    public Transform displayOrigin;
    public Transform monitorTransform;
    public Transform monitorFrameTransform;
    /// <summary>
    /// Kept at the monitor's world position by Fetch and UpdateModel.
    /// </summary>
    public Transform dataOrigin;

    public MultipleDisplayHandler multipleDisplayHandler;
    public MeshRenderer trackerCamMeshRenderer;

    /// <summary>
    /// SmoothDamp velocity for the monitor scale, owned by Update; Vector3.SmoothDamp reads and
    /// writes it across frames.
    /// </summary>
    private Vector3 refMonitorDimensions;
    /// <summary>
    /// Target monitor scale in metres: x is width, y is height, and z keeps the monitor depth
    /// already in the scene.
    /// </summary>
    private Vector3 monitorDimensionsInMeters;
    /// <summary>
    /// Multiplier on the texture scales set in HandleBleedingEdgeMaterials; values above 1 spread
    /// the texture past the mesh edges.
    /// </summary>
    public float factor = 1.2f;
    public float monitorScaleSmoothing = 0.1f;

    private Vector3 refGimbalPosition;
    private Vector3 gimbalLocalPosition;
    public float gimbalPositionSmoothing = 0.1f;

    private float refGimbalPitch;
    /// <summary>
    /// gimbalPitch is the target in signed degrees (-180 to 180); gimbalPitchSmoothed is the value
    /// actually written to the gimbal each frame.
    /// </summary>
    private float gimbalPitch, gimbalPitchSmoothed;
    public float gimbalPitchSmoothing = 0.1f;

    /// <summary>
    /// Each flag is true on frames where its value is still being damped, and is cleared on the
    /// first frame it has arrived.
    /// </summary>
    private bool changingScale;
    private bool changingPosition;
    private bool changingRotation;

    /// <summary>
    /// Picks centimetres or inches for the text fields and labels only; sliders always stay in
    /// centimetres. Persisted under the "UseMetric" pref.
    /// </summary>
    public bool useMetric = true;
    public Toggle UseMetricToggle;
    public Toggle flipCameraToggle;
    public Toggle flipTracker6Toggle;
    /* Text identifying a Tracker 6, matched case-insensitively against the
     * device name, model and serial number. */
    [Tooltip("Text identifying a Tracker 6, matched case-insensitively against the device name, model and serial number.")]
    public string tracker6DeviceName = "Tracker 6";
    /// <summary>
    /// The model's authored rotation, captured once in SetupFlipCamera, so a flip is applied on top
    /// of it and repeated flips don't add up.
    /// </summary>
    private Quaternion tracker6BaseRotation = Quaternion.identity;

    public Text positionCMinches;

    public Slider sliderX;
    public InputField inputFieldX;

    public Slider sliderY;
    public InputField inputFieldY;

    public Slider sliderZ;
    public InputField inputFieldZ;

    public Slider sliderPitch;
    public InputField inputFieldPitch;

    public Text displaySizeCMinches;

    public Slider sliderDisplayWidth;
    public InputField inputFieldDisplayWidth;

    public Slider sliderDisplayHeight;
    public InputField inputFieldDisplayHeight;

    /// <summary>
    /// Snapshot of the values read from the tracker at startup; filled in the FromEyeTracker branch
    /// of SetupUIFields and restored by Revert.
    /// </summary>
    private UserData _revertData;

    private bool isNexus;
    private bool isTracker6;

    [Serializable]
    private struct UserData
    {
        public Vector3 trackerPosition;
        public Vector3 trackerRotation;
        public Vector2 displayDimensionsInCM;
        public int displayNo;
        public String displayID;
        public tobii_enabled_eye_t enabledEyes;
    }

    /// <summary>
    /// The order matters: prefs load before the fields are filled so units are right, the device
    /// must be connected before Fetch, and SetupFlipCamera runs last because it reads isTracker6.
    /// </summary>
    IEnumerator Start()
    {
        LoadPrefs();

        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;

        // Polls once per frame with no timeout, so the screen stays unfilled until the device
        // connects.
        while (!streamEngineDevice.IsConnected)
        {
            yield return null;
        }

        Fetch(DataType.FromEyeTracker);

        // After Fetch, scale x is the width the device reported; zero means no display area is
        // configured, so default values are shown instead.
        if (monitorTransform.localScale.x == 0)
        {
            SetupUIFields(DataType.Defaults);
        }
        else
        {
            SetupUIFields(DataType.FromEyeTracker);
        }

        string deviceName = "";
        streamEngineDevice.GetTobiiDeviceName(out deviceName);

        // The flags are set only when the name query succeeds. isNexus needs an exact match, while
        // the tracker6 check is a case-insensitive substring match.
        if (streamEngineDevice.GetTobiiDeviceName(out deviceName))
        {
            Debug.Log("Tobii device name: " + deviceName);

            isNexus = deviceName == "SENSE";
            isTracker6 = MatchesTracker6(deviceName);
        }

        if (streamEngineDevice.GetTobiiDeviceInfo(out var devInfo))
        {
            Debug.Log("Tobii device model: " + devInfo.model + ", generation: " + devInfo.generation + ", serial: " + devInfo.serial_number);

            // The |= means a match in the name, the model or the serial sets the flag, and a later
            // miss never clears it.
            isTracker6 |= MatchesTracker6(devInfo.model) || MatchesTracker6(devInfo.serial_number);
        }

        // The generic tracker mesh is shown only when neither specialised model applies.
        tracker.GetComponent<MeshRenderer>().enabled = !isNexus && !isTracker6;

        nexusCam.SetActive(isNexus);

        if (tracker6 != null)
        {
            tracker6.SetActive(isTracker6);
        }

        SetupFlipCamera();
    }

    /// <summary>
    /// Case-insensitive ordinal substring test; it returns false when either string is null or
    /// empty, so an empty tracker6DeviceName turns detection off.
    /// </summary>
    private bool MatchesTracker6(string value)
    {
        return !string.IsNullOrEmpty(tracker6DeviceName)
            && !string.IsNullOrEmpty(value)
            && value.IndexOf(tracker6DeviceName, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Stores the unit choice as 1 or 0 and flushes prefs to disk right away.
    /// </summary>
    public void SavePrefs()
    {
        PlayerPrefs.SetInt("UseMetric", useMetric ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key reads as 1, so only a stored 0 changes anything. Without notify,
    /// OnToggleMetric doesn't fire and convert fields that aren't filled yet.
    /// </summary>
    public void LoadPrefs()
    {
        if (PlayerPrefs.GetInt("UseMetric", 1) == 0)
        {
            useMetric = false;
            UseMetricToggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// Three independent damping channels (scale, position, pitch); any of them moving calls
    /// UpdateModel, so the device may get several updates in one frame.
    /// </summary>
    void Update()
    {
        // Unity's Vector3 inequality is approximate, so this branch stops once the damped scale is
        // within a tiny tolerance of the target.
        if (monitorTransform.localScale != monitorDimensionsInMeters)
        {
            monitorTransform.localScale = Vector3.SmoothDamp(monitorTransform.localScale, monitorDimensionsInMeters, ref refMonitorDimensions, monitorScaleSmoothing);

            // The frame is 1 cm wider and taller than the screen and 2 mm thinner, so it shows
            // around the screen's edges.
            monitorFrameTransform.localScale = monitorTransform.localScale + new Vector3(0.01f, 0.01f, -0.002f);

            // This puts the screen's top edge and front face at the parent origin. For example, a
            // height of 0.3 m centres it at y = -0.15.
            monitorTransform.localPosition = new Vector3(0, -monitorTransform.localScale.y / 2, monitorTransform.localScale.z / 2);
            monitorFrameTransform.localPosition = monitorTransform.localPosition;

            // Keeps the camera textures matched to the new aspect ratio while the scale animates.
            HandleBleedingEdgeMaterials(monitorTransform.localScale.x, monitorTransform.localScale.y);

            multipleDisplayHandler.AlignMultiMonitorsGroup();

            UpdateModel();

            changingScale = true;
        }
        else if (changingScale)
        {
            changingScale = false;
        }

        if (gimbal.localPosition != gimbalLocalPosition)
        {
            gimbal.localPosition = Vector3.SmoothDamp(gimbal.localPosition, gimbalLocalPosition, ref refGimbalPosition, gimbalPositionSmoothing);

            UpdateModel();

            changingPosition = true;
        }
        else if (changingPosition)
        {
            changingPosition = false;
        }

        // Mathf.Approximately is used for the float pitch, so damping ends within float tolerance.
        if (!Mathf.Approximately(gimbalPitchSmoothed, gimbalPitch))
        {
            // Plain SmoothDamp rather than SmoothDampAngle is enough here because both values are
            // kept as signed degrees and never wrap past 180.
            gimbalPitchSmoothed = Mathf.SmoothDamp(gimbalPitchSmoothed, gimbalPitch, ref refGimbalPitch, gimbalPitchSmoothing);
            gimbal.localRotation = Quaternion.Euler(gimbalPitchSmoothed, 0.0f, 0.0f);

            UpdateModel();

            changingRotation = true;
        }
        else if (changingRotation)
        {
            changingRotation = false;
        }
    }

    /// <summary>
    /// Builds the scene from the device's stored geometry: the sensor pose, the mounting position,
    /// the feature points, a temporary tilt by the tracker angle, and the display size. The gimbal,
    /// displayOrigin and monitor transforms end up matching the device.
    /// </summary>
    void Fetch(DataType dataType)
    {
        Transform sensorOriginTransform = streamEngineDevice.GetSensorOriginTransformInMetersFromTrackerOrigin();
        sensor.localPosition = sensorOriginTransform.localPosition;
        sensor.localRotation = sensorOriginTransform.localRotation;

        Transform externalPositionTransform = streamEngineDevice.GetExternalPositionTransformInMetersFromBottomOfScreen();
        gimbal.localPosition = externalPositionTransform.localPosition;

        tracker.parent = gimbal;

        streamEngineDevice.PlaceTrackerFeaturePoints(topleftDataPoint, toprightDataPoint, bottomleftDataPoint);

        // Bottom-centre of the display: x is the midpoint of the two top corners and y, z come
        // from the bottom-left. For example, top-left x -0.25 and top-right x 0.25 give x = 0.
        float xLevelDataPoints = (topleftDataPoint.transform.localPosition.x + toprightDataPoint.transform.localPosition.x) / 2;
        Vector3 pos = new Vector3(xLevelDataPoints, bottomleftDataPoint.transform.localPosition.y, bottomleftDataPoint.transform.localPosition.z);
        midbotSphere.localPosition = pos;

        // Setting parent keeps the world pose, so this reads the point in this component's space
        // for displayOrigin and then restores the original parent.
        Transform prevParent = midbotSphere.parent;
        midbotSphere.parent = transform;
        displayOrigin.localPosition = midbotSphere.localPosition;
        midbotSphere.parent = prevParent;

        // Re-parenting keeps dataOrigin's world pose but makes it follow displayOrigin from now
        // on.
        dataOrigin.parent = displayOrigin;

        float displayAngle = streamEngineDevice.GetTrackerAngleFromTracker();
        // Tilting displayOrigin and then re-parenting gimbal, which keeps its world pose, leaves
        // the gimbal's local rotation as the tracker's pitch relative to the tilted display.
        displayOrigin.localRotation = Quaternion.Euler(displayAngle, 0.0f, 0.0f);
        gimbal.parent = displayOrigin.transform;

        // Euler angles come in 0–360; anything above 180 is shifted to a negative value, so 350
        // becomes -10.
        float displayLocalPitch = gimbal.localEulerAngles.x > 180 ? gimbal.localEulerAngles.x - 360 : gimbal.localEulerAngles.x;
        gimbal.localEulerAngles = new Vector3(displayLocalPitch, 0, 0);
        // Target and smoothed value are both set so Update doesn't animate from a stale pitch.
        gimbalPitchSmoothed = gimbalPitch = displayLocalPitch;

        Vector2 currentDisplaySize = streamEngineDevice.GetDisplayAreaInMeters();

        float width = currentDisplaySize.x;
        float height = currentDisplaySize.y;
        // Width and height come from the device; z keeps the depth authored in the scene.
        monitorTransform.localScale = new Vector3(width, height, monitorTransform.localScale.z);

        monitorFrameTransform.localScale = monitorTransform.localScale + new Vector3(0.01f, 0.01f, -0.002f);

        monitorTransform.localPosition = new Vector3(0, -height / 2, monitorTransform.localScale.z / 2);
        monitorFrameTransform.localPosition = monitorTransform.localPosition;

        // Moves dataOrigin to the monitor's centre, in step with what UpdateModel does on every
        // change.
        dataOrigin.position = monitorTransform.position;

        // Removes the temporary tilt so the display stands upright; the gimbal keeps its local
        // pitch, so the tracker stays tilted relative to it.
        displayOrigin.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

        HandleBleedingEdgeMaterials(width, height);
    }

    /// <summary>
    /// Sets texture scale and offset on materials 2 and 3 of the camera mesh from the aspect ratio.
    /// Material 3 is always half the scale of material 2, and each is centred by an offset of (1 -
    /// scale) / 2.
    /// </summary>
    private void HandleBleedingEdgeMaterials(float width, float height)
    {
        float r = width / height;

        // Landscape case. For width 0.6, height 0.3 and factor 1.2: r = 2, material 2 gets scale
        // (2.4, 1.2) and offset (-0.7, -0.1), and material 3 gets scale (1.2, 0.6) and offset
        // (-0.1, 0.2).
        if (r > 1)
        {
            trackerCamMeshRenderer.materials[2].mainTextureScale = new Vector2(r * factor, 1f * factor);
            trackerCamMeshRenderer.materials[3].mainTextureScale = trackerCamMeshRenderer.materials[2].mainTextureScale / 2;

            trackerCamMeshRenderer.materials[2].mainTextureOffset = new Vector2((1f - r * factor) / 2, (1f - factor) / 2);
            trackerCamMeshRenderer.materials[3].mainTextureOffset = new Vector2((1 - trackerCamMeshRenderer.materials[3].mainTextureScale.x) / 2, (1 - trackerCamMeshRenderer.materials[3].mainTextureScale.y) / 2);
        }
        else
        {
            // Portrait or square: the ratio is inverted so r is at least 1, and material 3 is
            // computed first, with material 2 set to double it.
            r = height / width;

            trackerCamMeshRenderer.materials[3].mainTextureScale = new Vector2(1f * factor / 2, r * factor / 2);
            trackerCamMeshRenderer.materials[2].mainTextureScale = trackerCamMeshRenderer.materials[3].mainTextureScale * 2;

            trackerCamMeshRenderer.materials[2].mainTextureOffset = new Vector2((1 - trackerCamMeshRenderer.materials[2].mainTextureScale.x) / 2, (1 - trackerCamMeshRenderer.materials[2].mainTextureScale.y) / 2);
            trackerCamMeshRenderer.materials[3].mainTextureOffset = new Vector2((1 - trackerCamMeshRenderer.materials[3].mainTextureScale.x) / 2, (1 - trackerCamMeshRenderer.materials[3].mainTextureScale.y) / 2);
        }
    }

    /// <summary>
    /// Chooses which source SetupUIFields fills the fields from.
    /// </summary>
    enum DataType
    {
        Defaults = 0,
        FromEyeTracker = 1,
        FromJSON = 2,
        Revert = 3
    }

    enum Unit { CMs = 0, Meters = 1, Inches = 2 }

    /// <summary>
    /// The FromEyeTracker branch reads the live scene, fills the fields, takes the revert snapshot
    /// and returns. The other branches fill a UserData struct and apply it to the fields and
    /// targets.
    /// </summary>
    private void SetupUIFields(DataType dataType)
    {
        Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

        if (dataType == DataType.FromEyeTracker)
        {
            _revertData = new UserData();

            positionCMinches.text = "Position (" + (useMetric ? "cm" : "in") + ")";
            displaySizeCMinches.text = "Display Size (" + (useMetric ? "cm" : "in") + ")";

            // The x value is negated because positive UI x points the opposite way to the gimbal's
            // local x. Text is rounded to 2 decimals, while slider values are unrounded
            // centimetres.
            inputFieldX.SetTextWithoutNotify("" + ConvertUnit(-gimbal.localPosition.x, Unit.Meters, currentUnit, 2));
            inputFieldY.SetTextWithoutNotify("" + ConvertUnit(gimbal.localPosition.y, Unit.Meters, currentUnit, 2));
            inputFieldZ.SetTextWithoutNotify("" + ConvertUnit(gimbal.localPosition.z, Unit.Meters, currentUnit, 2));

            sliderX.value = ConvertUnit(-gimbal.localPosition.x, Unit.Meters, Unit.CMs, -1);
            sliderY.value = ConvertUnit(gimbal.localPosition.y, Unit.Meters, Unit.CMs, -1);
            sliderZ.value = ConvertUnit(gimbal.localPosition.z, Unit.Meters, Unit.CMs, -1);
            // Target equals the current position, so Update has nothing to animate.
            gimbalLocalPosition = gimbal.localPosition;

            float displayLocalPitch = (gimbal.localEulerAngles.x > 180 ? gimbal.localEulerAngles.x - 360 : gimbal.localEulerAngles.x);
            // Rounds to a tenth of a degree, so -7.46 becomes -7.5.
            displayLocalPitch = Mathf.Round(displayLocalPitch * 10.0f) * 0.1f;

            sliderPitch.value = displayLocalPitch;
            inputFieldPitch.text = "" + displayLocalPitch;

            Vector2 currentDisplaySize = streamEngineDevice.GetDisplayAreaInMeters();

            float widthInMeters = currentDisplaySize.x;
            float heightInMeters = currentDisplaySize.y;

            // Either side below 5 cm counts as no usable display size.
            if (widthInMeters < 0.05f || heightInMeters < 0.05f)
            {
                /* The service reported no usable display size, so fall back to the
                 * physical size of the display the UI is rendered on. */
                float widthCm = Screen.width / (Screen.dpi / 2.54f);
                // Dots per inch divided by 2.54 gives pixels per centimetre; 1080 px at 96 dpi is
                // about 28.6 cm.
                float heightCm = Screen.height / (Screen.dpi / 2.54f);

                sliderDisplayWidth.value = widthCm;
                inputFieldDisplayWidth.text = "" + ConvertUnit(widthCm, Unit.CMs, currentUnit, 2);

                sliderDisplayHeight.value = heightCm;
                inputFieldDisplayHeight.text = "" + ConvertUnit(heightCm, Unit.CMs, currentUnit, 2);
            }
            else
            {
                sliderDisplayWidth.value = ConvertUnit(monitorTransform.localScale.x, Unit.Meters, Unit.CMs, -1);
                inputFieldDisplayWidth.text = "" + ConvertUnit(monitorTransform.localScale.x, Unit.Meters, currentUnit, 2);

                sliderDisplayHeight.value = ConvertUnit(monitorTransform.localScale.y, Unit.Meters, Unit.CMs, -1);
                inputFieldDisplayHeight.text = "" + ConvertUnit(monitorTransform.localScale.y, Unit.Meters, currentUnit, 2);
            }

            // The revert snapshot is taken from the slider values just set, so it holds the values
            // read from the tracker when the screen opened, in centimetres with the UI's sign.
            _revertData.trackerPosition = new Vector3(sliderX.value, sliderY.value, sliderZ.value);
            _revertData.trackerRotation = new Vector3(sliderPitch.value, 0, 0);
            _revertData.displayDimensionsInCM = new Vector2(sliderDisplayWidth.value, sliderDisplayHeight.value);
            // The display is identified here by its id; displayNo stays 0.
            _revertData.displayID = streamEngineDevice.GetDisplayId();
            _revertData.displayNo = 0;
            streamEngineDevice.GetEnabledEye(out _revertData.enabledEyes);

            // The target scale equals the current scale, so Update stays idle until a control
            // changes it.
            monitorDimensionsInMeters = monitorTransform.localScale;
            // Same signed-degree conversion as in Fetch, read from localRotation.
            gimbalPitch = gimbal.localRotation.eulerAngles.x > 180 ? gimbal.localRotation.eulerAngles.x - 360 : gimbal.localRotation.eulerAngles.x;
            // Selects the active display by id, while the other branches select it by number.
            multipleDisplayHandler.SetActiveDisplayByID(streamEngineDevice.GetDisplayId());

            return;
        }

        // The default struct holds zeros; the branches below overwrite it for Defaults and Revert.
        UserData currentUserData = new UserData();

        if (dataType == DataType.Defaults)
        {
            currentUserData.trackerPosition = new Vector3(0, 0, 0);
            currentUserData.trackerRotation = new Vector3(0, 0, 0);
            // Scaled by 100 into the centimetres the struct holds.
            currentUserData.displayDimensionsInCM = multipleDisplayHandler.GetMainDisplayDimension() * 100;
            currentUserData.displayNo = 0;
            currentUserData.displayID = multipleDisplayHandler.GetMainDisplayID();
            currentUserData.enabledEyes = tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH;
        }
        else if (dataType == DataType.Revert)
        {
            currentUserData = _revertData;
        }

        inputFieldX.text = "" + ConvertUnit(currentUserData.trackerPosition.x, Unit.CMs, currentUnit, 2);
        inputFieldY.text = "" + ConvertUnit(currentUserData.trackerPosition.y, Unit.CMs, currentUnit, 2);
        inputFieldZ.text = "" + ConvertUnit(currentUserData.trackerPosition.z, Unit.CMs, currentUnit, 2);

        sliderX.value = currentUserData.trackerPosition.x;
        sliderY.value = currentUserData.trackerPosition.y;
        sliderZ.value = currentUserData.trackerPosition.z;
        // Converts centimetres to metres and undoes the UI's x sign; a UI x of 10 cm gives a
        // gimbal x of -0.1 m.
        gimbalLocalPosition = new Vector3(-currentUserData.trackerPosition.x, currentUserData.trackerPosition.y, currentUserData.trackerPosition.z) / 100;

        sliderPitch.value = currentUserData.trackerRotation.x;
        inputFieldPitch.text = "" + currentUserData.trackerRotation.x;
        gimbalPitch = currentUserData.trackerRotation.x;

        sliderDisplayWidth.value = currentUserData.displayDimensionsInCM.x;
        inputFieldDisplayWidth.text = "" + ConvertUnit(currentUserData.displayDimensionsInCM.x, Unit.CMs, currentUnit, 2);

        sliderDisplayHeight.value = currentUserData.displayDimensionsInCM.y;
        inputFieldDisplayHeight.text = "" + ConvertUnit(currentUserData.displayDimensionsInCM.y, Unit.CMs, currentUnit, 2);

        // Only width and height change; the depth of the monitor mesh is kept.
        monitorDimensionsInMeters = new Vector3(currentUserData.displayDimensionsInCM.x / 100, currentUserData.displayDimensionsInCM.y / 100, monitorTransform.localScale.z);
        multipleDisplayHandler.SetActiveDisplayByNo(currentUserData.displayNo);

    }

    /// <summary>
    /// Ignored while the text field has focus, so a slider change caused by typing doesn't
    /// overwrite the text. The other two axes are taken from the gimbal's current, possibly still
    /// moving, position.
    /// </summary>
    public void OnXSliderChanged(float val_CM)
    {
        Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

        if (!inputFieldX.isFocused)
        {
            inputFieldX.text = "" + ConvertUnit(val_CM, Unit.CMs, currentUnit, 2);
            gimbalLocalPosition = new Vector3(ConvertUnit(-val_CM, Unit.CMs, Unit.Meters, -1), gimbal.localPosition.y, gimbal.localPosition.z);
        }
    }

    /// <summary>
    /// Acts only while the user is typing in the field. Unparsable text becomes 0 through
    /// ConvertStr. For example, "12,5" in inches gives 31.75 on the slider and -0.3175 m as the
    /// gimbal x.
    /// </summary>
    public void OnXInputFieldChanged(string str)
    {
        Unit unit = useMetric ? Unit.CMs : Unit.Inches;

        if (inputFieldX.isFocused)
        {
            sliderX.value = ConvertStr(str, unit, Unit.CMs, -1);
            gimbalLocalPosition = new Vector3(-ConvertStr(str, unit, Unit.Meters, -1), gimbal.localPosition.y, gimbal.localPosition.z);
        }
    }

    /// <summary>
    /// Same pattern as X, but without negation because the UI and gimbal y share a sign.
    /// </summary>
    public void OnYSliderChanged(float val_CM)
    {
        Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

        if (!inputFieldY.isFocused)
        {
            inputFieldY.text = "" + ConvertUnit(val_CM, Unit.CMs, currentUnit, 2);
            gimbalLocalPosition = new Vector3(gimbal.localPosition.x, ConvertUnit(val_CM, Unit.CMs, Unit.Meters, -1), gimbal.localPosition.z);
        }
    }

    /// <summary>
    /// Typed Y value: the slider is driven in centimetres and the gimbal target in metres;
    /// unparsable text becomes 0.
    /// </summary>
    public void OnYInputFieldChanged(string str)
    {
        Unit unit = useMetric ? Unit.CMs : Unit.Inches;

        if (inputFieldY.isFocused)
        {
            sliderY.value = ConvertStr(str, unit, Unit.CMs, -1);
            gimbalLocalPosition = new Vector3(gimbal.localPosition.x, ConvertStr(str, unit, Unit.Meters, -1), gimbal.localPosition.z);
        }
    }

    /// <summary>
    /// Same pattern as Y, for the depth axis.
    /// </summary>
    public void OnZSliderChanged(float val_CM)
    {
        Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

        if (!inputFieldZ.isFocused)
        {
            inputFieldZ.text = "" + ConvertUnit(val_CM, Unit.CMs, currentUnit, 2);
            gimbalLocalPosition = new Vector3(gimbal.localPosition.x, gimbal.localPosition.y, ConvertUnit(val_CM, Unit.CMs, Unit.Meters, -1));
        }
    }

    /// <summary>
    /// Typed Z value, handled like Y.
    /// </summary>
    public void OnZInputFieldChanged(string str)
    {
        Unit unit = useMetric ? Unit.CMs : Unit.Inches;

        if (inputFieldZ.isFocused)
        {
            sliderZ.value = ConvertStr(str, unit, Unit.CMs, -1);
            gimbalLocalPosition = new Vector3(gimbal.localPosition.x, gimbal.localPosition.y, ConvertStr(str, unit, Unit.Meters, -1));
        }
    }

    /// <summary>
    /// The text shows the angle rounded to 0.1 degrees, while the target keeps the full slider
    /// value.
    /// </summary>
    public void OnPitchSliderChanged(float val)
    {
        if (!inputFieldPitch.isFocused)
        {
            inputFieldPitch.text = "" + Mathf.Round(val * 10.0f) * 0.1f;
            gimbalPitch = val;
        }
    }

    /// <summary>
    /// Parse failures leave everything unchanged. This uses the current culture's parse rather than
    /// ConvertStr. Typed values are clamped to ±45 degrees for both slider and target.
    /// </summary>
    public void OnPitchInputFieldChanged(string val)
    {
        float parsedVal;
        if (!float.TryParse(val, out parsedVal))
        {
            return;
        }
        float clampedVal = Mathf.Clamp(parsedVal, -45f, 45f);

        if (inputFieldPitch.isFocused)
        {
            sliderPitch.value = clampedVal;
            gimbalPitch = clampedVal;
        }
    }

    /// <summary>
    /// Slider width in centimetres becomes the target width in metres.
    /// </summary>
    public void OnDisplayWidthSliderChanged(float valInCM)
    {
        if (!inputFieldDisplayWidth.isFocused)
        {
            Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

            inputFieldDisplayWidth.text = "" + ConvertUnit(valInCM, Unit.CMs, currentUnit, 2);
            monitorDimensionsInMeters.x = ConvertUnit(valInCM, Unit.CMs, Unit.Meters, -1);
        }
    }

    /// <summary>
    /// The target is clamped to 0.05–3 m, but the slider gets the unclamped value, so typing 400 cm
    /// sets the target to 3 m.
    /// </summary>
    public void OnDisplayWidthInputFieldChanged(string str)
    {
        Unit unit = useMetric ? Unit.CMs : Unit.Inches;

        if (inputFieldDisplayWidth.isFocused)
        {
            sliderDisplayWidth.value = ConvertStr(str, unit, Unit.CMs, -1);
            monitorDimensionsInMeters.x = Mathf.Clamp(ConvertStr(str, unit, Unit.Meters, -1), 0.05f, 3);
        }
    }

    public void OnDisplayHeightSliderChanged(float valInCM)
    {
        if (!inputFieldDisplayHeight.isFocused)
        {
            Unit currentUnit = useMetric ? Unit.CMs : Unit.Inches;

            inputFieldDisplayHeight.text = "" + ConvertUnit(valInCM, Unit.CMs, currentUnit, 2);
            monitorDimensionsInMeters.y = ConvertUnit(valInCM, Unit.CMs, Unit.Meters, -1);
        }
    }

    /// <summary>
    /// Same as width: the typed height is clamped to 0.05–3 m for the target only.
    /// </summary>
    public void OnDisplayHeightInputFieldChanged(string str)
    {
        Unit unit = useMetric ? Unit.CMs : Unit.Inches;

        if (inputFieldDisplayHeight.isFocused)
        {
            sliderDisplayHeight.value = ConvertStr(str, unit, Unit.CMs, -1);
            monitorDimensionsInMeters.y = Mathf.Clamp(ConvertStr(str, unit, Unit.Meters, -1), 0.05f, 3);
        }
    }

    /// <summary>
    /// Stores the main camera's target display under "targetDisplay" for the next scene, loads
    /// "GazeCalibration" by name, and yields each frame until loading finishes.
    /// </summary>
    IEnumerator LoadYourAsyncScene()
    {
        PlayerPrefs.SetInt("targetDisplay", Camera.main.targetDisplay);

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("GazeCalibration");

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    public void OnCalibrateButtonPressed()
    {
        StartCoroutine(LoadYourAsyncScene());
    }

    public void OnDefaultsButtonPressed()
    {
        SetupUIFields(DataType.Defaults);
    }

    /// <summary>
    /// Before Start has filled the snapshot, this restores an all-zero UserData.
    /// </summary>
    public void OnRevertAllButtonPressed()
    {
        SetupUIFields(DataType.Revert);
    }

    /// <summary>
    /// Application.Quit has no effect in the editor.
    /// </summary>
    public void OnExitButtonPressed()
    {
        Application.Quit();
    }

    /// <summary>
    /// Setting parent keeps the world pose, so each corner's localPosition under sensor is its
    /// position in sensor space. All three corners are then restored to the top-left corner's
    /// original parent.
    /// </summary>
    private void UpdateModel()
    {
        // Moves dataOrigin to the animated monitor first, so corner positions are read after the
        // latest change.
        dataOrigin.position = monitorTransform.position;

        Transform prevParent = displayTopLeft.transform.parent;
        displayTopLeft.transform.parent = sensor.transform;
        displayTopRight.transform.parent = sensor.transform;
        displayBottomLeft.transform.parent = sensor.transform;

        Tobii.ReferenceBool applied = new Tobii.ReferenceBool(false);
        streamEngineDevice.ApplyDisplaySettings(applied, displayTopLeft.transform.localPosition, displayTopRight.transform.localPosition, displayBottomLeft.transform.localPosition);

        displayTopLeft.transform.parent = prevParent;
        displayTopRight.transform.parent = prevParent;
        displayBottomLeft.transform.parent = prevParent;
    }

    /// <summary>
    /// Logs, then asks the device to place the feature-point objects again from its current data.
    /// </summary>
    public void CommitChanges()
    {
        Debug.Log("COMMIT CHANGES");

        streamEngineDevice.PlaceTrackerFeaturePoints(topleftDataPoint, toprightDataPoint, bottomleftDataPoint);
    }

    /// <summary>
    /// Converts the texts already shown from the old unit to the new one; sliders stay in
    /// centimetres and the pitch stays in degrees. Because of 2-decimal rounding, 50 cm becomes
    /// 19.69 in, which converts back to 50.01 cm.
    /// </summary>
    public void OnToggleMetric(bool state)
    {
        Unit fromUnit = useMetric ? Unit.CMs : Unit.Inches;
        useMetric = state;
        Unit toUnit = useMetric ? Unit.CMs : Unit.Inches;

        SavePrefs();

        positionCMinches.text = "Position (" + (useMetric ? "cm" : "in") + ")";
        displaySizeCMinches.text = "Display Size (" + (useMetric ? "cm" : "in") + ")";

        inputFieldX.text = "" + ConvertStr(inputFieldX.text, fromUnit, toUnit, 2);
        inputFieldY.text = "" + ConvertStr(inputFieldY.text, fromUnit, toUnit, 2);
        inputFieldZ.text = "" + ConvertStr(inputFieldZ.text, fromUnit, toUnit, 2);

        inputFieldDisplayWidth.text = "" + ConvertStr(inputFieldDisplayWidth.text, fromUnit, toUnit, 2);
        inputFieldDisplayHeight.text = "" + ConvertStr(inputFieldDisplayHeight.text, fromUnit, toUnit, 2);
    }

    /* Shows the flip toggles that apply to the connected hardware, restores the
     * camera flip stored on the display id and turns the Tracker 6 model to match. */
    private void SetupFlipCamera()
    {
        if (tracker6 != null)
        {
            // Captured before any flip so ApplyTracker6Orientation always starts from the authored
            // rotation.
            tracker6BaseRotation = tracker6.transform.localRotation;
        }

        bool flipCameraSupported = HT1CameraFlip.IsPresent();
        var flipCameraToggleObject = flipCameraToggle != null ? flipCameraToggle.gameObject : null;
        var flipTracker6ToggleObject = flipTracker6Toggle != null ? flipTracker6Toggle.gameObject : null;
        if (flipCameraToggleObject != null)
        {
            flipCameraToggleObject.SetActive(flipCameraSupported);
        }
        if (flipTracker6ToggleObject != null)
        {
            flipTracker6ToggleObject.SetActive(isTracker6);
        }

        if (!flipCameraSupported)
        {
            /* No flip camera: the models stay unflipped. */
            if (flipTracker6Toggle != null)
            {
                flipTracker6Toggle.SetIsOnWithoutNotify(false);
            }
            return;
        }

        int roll;
        // A value stored on the display id wins and is written back to the device. Otherwise the
        // device's own roll is read, and 2 (unflipped) is used if that fails too.
        string storedFlip = StreamEngineDeviceSingleton.GetDisplayIdValue(streamEngineDevice.GetDisplayId(), StreamEngineDeviceSingleton.DisplayIdFlipKey);
        if (int.TryParse(storedFlip, out roll))
        {
            HT1CameraFlip.SetRoll(roll);   /* reapply the stored state */
        }
        else if (!HT1CameraFlip.TryGetRoll(out roll))
        {
            roll = 2;
        }

        // Only a roll of 1 counts as flipped; any other value shows unflipped.
        bool flipped = roll == 1;
        SetFlipTogglesWithoutNotify(flipped);
        ApplyTracker6Orientation(flipped);
    }

    /// <summary>
    /// Without notify, updating both toggles doesn't call OnToggleFlipCamera again.
    /// </summary>
    private void SetFlipTogglesWithoutNotify(bool flipped)
    {
        if (flipCameraToggle != null)
        {
            flipCameraToggle.SetIsOnWithoutNotify(flipped);
        }
        if (flipTracker6Toggle != null)
        {
            flipTracker6Toggle.SetIsOnWithoutNotify(flipped);
        }
    }

    /// <summary>
    /// Adds a 180° turn about z to the captured base rotation; unflipped restores the base exactly.
    /// </summary>
    private void ApplyTracker6Orientation(bool flipped)
    {
        if (tracker6 == null)
        {
            return;
        }
        tracker6.transform.localRotation = tracker6BaseRotation
            * Quaternion.Euler(0.0f, 0.0f, flipped ? 180.0f : 0.0f);
    }

    public void OnToggleFlipCamera(bool flipped)
    {
        // Roll 1 means flipped and 2 means not flipped, the same values SetupFlipCamera reads.
        int roll = flipped ? 1 : 2;

        if (!HT1CameraFlip.SetRoll(roll))
        {
            /* Device refused the flip: leave the toggle showing the previous state. */
            SetFlipTogglesWithoutNotify(!flipped);
            return;
        }

        SetFlipTogglesWithoutNotify(flipped);
        ApplyTracker6Orientation(flipped);

        /* Store the state on the active display id. */
        string newId = StreamEngineDeviceSingleton.SetDisplayIdValue(
            streamEngineDevice.GetDisplayId(), StreamEngineDeviceSingleton.DisplayIdFlipKey, roll.ToString());
        // SetDisplayIdValue returns the display id with the flip key set, and that full string is
        // written back to the device.
        streamEngineDevice.SetDisplayIdRaw(newId);
    }

    public void OnButtonHelp()
    {
        Application.OpenURL("https://help.vendor.example/articles/setup/");
    }

    public void OnButtonSpeech()
    {
        Application.OpenURL("https://feedback.vendor.example/survey/");
    }

    /* Smoothly damps each Euler angle separately, wrapping across the -180 to 180 bounds. */
    public static Quaternion SmoothDampQuaternion(Quaternion current, Quaternion target, ref Vector3 currentVelocity, float smoothTime)
    {
        // Each axis goes through SmoothDampAngle, which takes the shortest way around 360, with a
        // separate velocity component per axis.
        Vector3 c = current.eulerAngles;
        Vector3 t = target.eulerAngles;
        return Quaternion.Euler(
          Mathf.SmoothDampAngle(c.x, t.x, ref currentVelocity.x, smoothTime),
          Mathf.SmoothDampAngle(c.y, t.y, ref currentVelocity.y, smoothTime),
          Mathf.SmoothDampAngle(c.z, t.z, ref currentVelocity.z, smoothTime)
        );
    }

    /// <summary>
    /// Same per-axis angle damping as above, on raw Euler vectors.
    /// </summary>
    public static Vector3 SmoothDampEuler(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
    {
        return new Vector3(
            Mathf.SmoothDampAngle(current.x, target.x, ref currentVelocity.x, smoothTime),
            Mathf.SmoothDampAngle(current.y, target.y, ref currentVelocity.y, smoothTime),
            Mathf.SmoothDampAngle(current.z, target.z, ref currentVelocity.z, smoothTime)
        );
    }

    /// <summary>
    /// Commas become dots before parsing with en-US rules, so "1,5" and "1.5" both give 1.5. Any
    /// exception, including null or empty text, returns 0.
    /// </summary>
    private float ConvertStr(string str, Unit fromUnit, Unit toUnit, int round)
    {
        try
        {
            float val = Convert.ToSingle(str.Replace(",", "."), new System.Globalization.CultureInfo("en-US"));
            return ConvertUnit(val, fromUnit, toUnit, round);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses 0.393701 inches per centimetre. A negative round returns the raw value; otherwise the
    /// value is rounded to that many decimals with Mathf.Round, which rounds halves to even. For
    /// example, 3 m to inches at 2 decimals gives 118.11.
    /// </summary>
    private float ConvertUnit(float val, Unit fromUnit, Unit toUnit, int round)
    {
        float convertedVal = 0;

        if (fromUnit == Unit.CMs)
        {
            if (toUnit == Unit.CMs)
            {
                convertedVal = val;
            }
            if (toUnit == Unit.Meters)
            {
                convertedVal = val / 100;
            }
            if (toUnit == Unit.Inches)
            {
                convertedVal = val * 0.393701f;
            }
        }
        if (fromUnit == Unit.Meters)
        {
            if (toUnit == Unit.Meters)
            {
                convertedVal = val;
            }
            if (toUnit == Unit.CMs)
            {
                convertedVal = val * 100;
            }
            if (toUnit == Unit.Inches)
            {
                convertedVal = (val * 100) * 0.393701f;
            }
        }
        if (fromUnit == Unit.Inches)
        {
            if (toUnit == Unit.Inches)
            {
                convertedVal = val;
            }
            if (toUnit == Unit.CMs)
            {
                convertedVal = val / 0.393701f;
            }
            if (toUnit == Unit.Meters)
            {
                convertedVal = (val / 0.393701f) / 100;
            }
        }
        if(round < 0)
        {
            return convertedVal;
        }
        float multiplier = Mathf.Pow(10, round);
        convertedVal = Mathf.Round(convertedVal * multiplier) / multiplier;

        return convertedVal;
    }
}
