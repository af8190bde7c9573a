/*
 * Builds each scene in code and registers the builders with EngineLoop by scene name, so loading
 * DisplaySetupTool, Main or GazeCalibration runs the matching builder. Helpers make a positioned
 * GameObject, a renderer whose bounds are a cube of a given size, and UI elements on a
 * RectTransform with their listener attached. A hover tip window is built the same way.
 * ScreenModel and DataPoints are shared by Main's two views. The static fields hold the latest
 * instance of key components and are overwritten each time their scene is built.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The scene builders: each creates its scene's objects, adds the project's components, sets
/// their fields and wires the UI events, as the scene files would. The last built components are
/// kept here for tests.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Each field is set when its builder runs and keeps the last instance, even after that scene
    /// is unloaded.
    /// </summary>
    public static AppManager Manager;
    public static Main Setup;
    public static HandleGimbalDrag GimbalDrag;
    public static MultipleDisplayHandler Displays;
    public static HandleWebCamVisualisation WebCam;
    public static CalibrationManager Calibration;

    public static void Register()
    {
        // Program calls this before its first LoadScene.
        EngineLoop.RegisterScene("DisplaySetupTool", BuildDisplaySetupTool);
        EngineLoop.RegisterScene("Main", BuildMain);
        EngineLoop.RegisterScene("GazeCalibration", BuildGazeCalibration);
    }

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        // With worldPositionStays false, the local position set next is relative to the parent; a
        // null parent makes a scene root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static MeshRenderer Mesh(string name, Transform parent, float x, float y, float z, float size, int materials = 1)
    {
        var renderer = Go(name, parent, x, y, z).AddComponent<MeshRenderer>();
        // size is the edge of a cube centred on the object, so 0.01 gives a 0.01 cube; the
        // renderer gets count new materials.
        renderer.localBounds = new Bounds(Vector3.zero, new Vector3(size, size, size));
        renderer.materials = Materials(materials);
        return renderer;
    }

    static Material[] Materials(int count)
    {
        var materials = new Material[count];
        for (int i = 0; i < count; i++)
        {
            materials[i] = new Material();
        }
        return materials;
    }

    /// <summary>A private [SerializeField] field, set as the scene loader would.</summary>
    static void SetSerialized(object target, string field, object value)
    {
        // Only fields declared on the target's runtime type are found, because private fields of
        // base classes are not returned by this lookup.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static RectTransform Ui(string name, Transform parent)
    {
        // Created with a RectTransform, so the cast below holds.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    static Transform MakeCanvas(string name)
    {
        RectTransform canvas = Ui(name, null);
        // A canvas is a root UI object with a Canvas component; Show lists such objects under
        // "canvases".
        canvas.gameObject.AddComponent<Canvas>();
        return canvas;
    }

    static Text Label(string name, Transform parent, string text)
    {
        var label = Ui(name, parent).gameObject.AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Slider MakeSlider(string name, Transform parent, float min, float max, UnityAction<float> changed)
    {
        var slider = Ui(name, parent).gameObject.AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        // Min and max are set before the listener is attached, so setting them does not call it.
        slider.onValueChanged.AddListener(changed);
        return slider;
    }

    static InputField Field(string name, Transform parent, UnityAction<string> changed)
    {
        var field = Ui(name, parent).gameObject.AddComponent<InputField>();
        field.onValueChanged.AddListener(changed);
        return field;
    }

    static Toggle MakeToggle(string name, Transform parent, bool on, UnityAction<bool> changed)
    {
        var toggle = Ui(name, parent).gameObject.AddComponent<Toggle>();
        // The first state is set without notification and before the listener, so building calls
        // no handler.
        toggle.SetIsOnWithoutNotify(on);
        toggle.onValueChanged.AddListener(changed);
        return toggle;
    }

    static Button MakeButton(string name, Transform parent, UnityAction clicked, string tip)
    {
        var button = Ui(name, parent).gameObject.AddComponent<Button>();
        button.onClick.AddListener(clicked);
        // The tip text goes on a HoverTip beside the button, shown through the HoverTipManager set
        // up by TipWindow.
        button.gameObject.AddComponent<HoverTip>().tipToShow = tip;
        return button;
    }

    /// <summary>The hover tip window that HoverTip shows through HoverTipManager.</summary>
    static void TipWindow(Transform canvas)
    {
        var manager = canvas.gameObject.AddComponent<HoverTipManager>();
        manager.offSet = new Vector2(10, -10);
        manager.tipWindow = Ui("tipWindow", canvas);
        manager.tipText = Ui("tipText", manager.tipWindow).gameObject.AddComponent<TextMeshProUGUI>();
        // The window starts inactive and is offset by 10, -10; its text is a TextMeshProUGUI
        // child.
        manager.tipWindow.gameObject.SetActive(false);
    }

    static void BuildDisplaySetupTool()
    {
        Go("App", null).AddComponent<App>();
        AppManager manager = Manager = Go("AppManager", null).AddComponent<AppManager>();

        // The head as tracked (metres, tracker frame) and as smoothed.
        GameObject head = Go("Head", null);
        var filter = head.AddComponent<FilterTestVector3>();
        // Both head transforms start 0.6 back along Z under Head, and AppManager gets the same two
        // transforms that the filter uses.
        filter.noisyTransform = manager.unfilteredHead = Go("unfilteredHead", head.transform, 0, 0, -0.6f).transform;
        filter.filteredTransform = manager.filteredHead = Go("filteredHead", head.transform, 0, 0, -0.6f).transform;
        manager.filterTestVector3 = filter;

        GameObject avatar = Go("Avatar", null, 0.6f, 0, -0.6f);
        var bones = avatar.AddComponent<HandleModelHeadRotation>();
        bones.ShoulderBone = Go("ShoulderBone", avatar.transform).transform;
        // The bones chain shoulder, then neck 0.12 above it, then head 0.1 above the neck.
        bones.NeckBone = Go("NeckBone", bones.ShoulderBone, 0, 0.12f, 0).transform;
        bones.HeadBone = Go("HeadBone", bones.NeckBone, 0, 0.1f, 0).transform;
        GameObject body = Go("AvatarMesh", avatar.transform);
        // The body mesh has three materials and a RemoveOutline on the same object.
        body.AddComponent<SkinnedMeshRenderer>().materials = Materials(3);
        body.AddComponent<RemoveOutline>();

        GameObject camera = Go("Main Camera", null, 0, 0, -0.6f);
        // Tagged MainCamera so the engine's main-camera lookup finds this one.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<FollowCameraLocally>();
        follow.sphere = Mesh("lookAtSphere", null, 0, 0, 0, 0.02f).transform;
        follow.head = manager.filteredHead;
        follow.tracker = Go("trackerOrigin", null).transform;

        TipWindow(MakeCanvas("TipCanvas"));
        Go("FPSCounter", null).AddComponent<FPSCounter>();

        Transform absent = MakeCanvas("TrackerAbsentCanvas");
        Label("trackerAbsentText", absent, "No eye tracker found. Connect one and start again.");
        // Both warning canvases start inactive and are handed to AppManager.
        absent.gameObject.SetActive(false);
        manager.trackerAbsentCanvas = absent;

        Transform licence = MakeCanvas("InvalidLicenseCanvas");
        // The error label starts empty; the Retry button on the same canvas calls
        // AppManager.OnRetryButtonPressed.
        licence.gameObject.AddComponent<InvalidLicenseWarningCanvasHandler>().errorText = Label("licenseErrorText", licence, "");
        MakeButton("Retry", licence, manager.OnRetryButtonPressed, "Check the licence and connect again");
        licence.gameObject.SetActive(false);
        manager.invalidlicenseCanvas = licence;
    }

    /// <summary>
    /// A screen model: the monitor hangs below its parent, which is turned half a turn about X so
    /// that the screen stands above the parent's origin with its face at z 0 (as Main and
    /// HandleWebCamVisualisation place it). The three corners sit on the screen face and share one
    /// parent under the monitor, so they follow its size.
    /// </summary>
    static GameObject[] ScreenModel(string prefix, Transform parent, out Transform monitor, out Transform frame, out Transform corners)
    {
        Transform pivot = Go(prefix + "screenPivot", parent).transform;
        // The half turn about X negates local y and z, so topLeft, placed at y -0.5, ends above
        // the monitor centre and bottomLeft, at y 0.5, ends below it, each offset scaled by the
        // monitor's size.
        pivot.localRotation = Quaternion.Euler(180, 0, 0);
        monitor = Mesh(prefix + "monitor", pivot, 0, 0, 0, 1).transform;
        frame = Mesh(prefix + "monitorFrame", pivot, 0, 0, 0, 1).transform;
        // The corners are children of the monitor, so scaling the monitor moves them with its
        // edges; the frame is a sibling and is scaled on its own.
        corners = Go(prefix + "displayCornersOrigin", monitor).transform;
        return new[]
        {
            Go(prefix + "displayTopLeft", corners, 0.5f, -0.5f, -0.5f),
            Go(prefix + "displayTopRight", corners, -0.5f, -0.5f, -0.5f),
            Go(prefix + "displayBottomLeft", corners, 0.5f, 0.5f, -0.5f),
        };
    }

    /// <summary>The display area's corners as the tracker stores them, and the middle of its bottom edge.</summary>
    static GameObject[] DataPoints(string prefix, Transform sensor)
    {
        // All four start at the sensor's origin with size 0.01; callers index them in this order.
        return new[]
        {
            Mesh(prefix + "topleftDataPoint", sensor, 0, 0, 0, 0.01f).gameObject,
            Mesh(prefix + "toprightDataPoint", sensor, 0, 0, 0, 0.01f).gameObject,
            Mesh(prefix + "bottomleftDataPoint", sensor, 0, 0, 0, 0.01f).gameObject,
            Mesh(prefix + "midbotSphere", sensor, 0, 0, 0, 0.01f).gameObject,
        };
    }

    static void BuildGazeCalibration()
    {
        Go("Main Camera", null).AddComponent<Camera>().gameObject.tag = "MainCamera";

        // The stimulus sits 3 along Z with size 0.1 and carries the point, sphere, focus-light and
        // light components.
        MeshRenderer stimulus = Mesh("StimulusPoint", null, 0, 0, 3, 0.1f);
        var point = stimulus.gameObject.AddComponent<Tobii.StimulusPoint>();
        stimulus.gameObject.AddComponent<CalibrationSphere>();
        var focus = stimulus.gameObject.AddComponent<HasFocusLight>();
        // Private serialized fields are set by name through reflection, so each name here must
        // match the component's own field.
        SetSerialized(focus, "stimulusPoint", point);
        SetSerialized(focus, "light", stimulus.gameObject.AddComponent<Light>());
        var grow = Mesh("StimulusHalo", stimulus.transform, 0, 0, 0, 1.5f).gameObject.AddComponent<GrowInverseToStimulusScale>();
        SetSerialized(grow, "stimulus", stimulus.transform);
        // Passed as the float 2f, because reflection's SetValue does not convert a boxed int to a
        // float field.
        SetSerialized(grow, "scaleFactor", 2f);

        Calibration = Go("CalibrationManager", null).AddComponent<CalibrationManager>();
        // The manager is given the same StimulusPoint that HasFocusLight holds.
        Calibration.stimulusPoint = point;
        Go("RealCalibration", null).AddComponent<RealCalibration>().testCalPoint = stimulus.transform;

        // The cluster sits 5 along Z, with points one unit to the left, above and to the right of
        // its centre.
        var cluster = Go("CalibrationCluster", null, 0, 0, 5).AddComponent<CalibrationCluster>();
        cluster.cluster1 = Mesh("cluster1", cluster.transform, -1, 0, 0, 0.2f).transform;
        cluster.cluster2 = Mesh("cluster2", cluster.transform, 0, 1, 0, 0.2f).transform;
        cluster.cluster3 = Mesh("cluster3", cluster.transform, 1, 0, 0, 0.2f).transform;

        var beans = Go("LerpIn", null, 0, 0, 3).AddComponent<LerpInAllChildBeans>();
        // Creates three beans named Bean1 to Bean3 under LerpIn.
        for (int i = 1; i <= 3; i++)
        {
            Mesh("Bean" + i, beans.transform, 0, 0, 0, 0.03f);
        }

        var fade = Go("FadeSprite", null, 0, 0, 2).AddComponent<FadeAndDestroySprite>();
        fade.renderer = Go("sprite", fade.transform).AddComponent<SpriteRenderer>();
        fade.mask = Go("mask", fade.transform).transform;
        // The fade curve rises linearly from 0 at time 0 to 1 at time 1.
        fade.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        var centimetres = Go("ScaleToCM", null, 0, -0.5f, 3).AddComponent<ScaleToCM>();
        centimetres.box = Mesh("cmBox", centimetres.transform, 0, 0, 0, 1).transform;

        Transform ui = MakeCanvas("CalibrationCanvas");
        // The intro label carries DestroySelf.
        Label("introText", ui, "Click to place the point. Keys: A start, space collect, B apply, C stop.").gameObject.AddComponent<DestroySelf>();
        // Recalibrate calls the beans component's form method and also gets a
        // MouseOverButtonHandler.
        MakeButton("Recalibrate", ui, beans.form, "Gather the points again").gameObject.AddComponent<MouseOverButtonHandler>();
        // The tip window is built on this scene's canvas, because each scene needs its own.
        TipWindow(ui);
    }
}
