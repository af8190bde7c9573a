/*
 * Builds the Main scene in code and wires its objects to a Main component and a HandleGimbalDrag
 * on the root, which are also kept in the static Setup and GimbalDrag fields. BuildMain makes the
 * tracker model with its sensor data points and the screen model under displayOrigin, then the
 * monitor overview from BuildMonitors. It adds a canvas of sliders, fields, toggles and buttons
 * whose events call Main's methods, and gimbal handles wired through PointerEvents. The alternate
 * view from BuildWebCamView comes last and is stored in WebCam. Commands finds objects by name, so
 * these names are what command lines refer to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Main, loaded additively by App: the tracker and screen model, its sliders and fields, the
    /// gimbal handles, the monitor overview and the alternate tracker view.
    /// </summary>
    static void BuildMain()
    {
        GameObject root = Go("Main", null);
        // HandleGimbalDrag is added to the root, while Main is read from it with GetComponent.
        GimbalDrag = root.AddComponent<HandleGimbalDrag>();
        Main main = Setup = root.GetComponent<Main>();
        Transform r = root.transform;

        // Fetch moves the tracker under the gimbal, puts displayOrigin at the bottom middle of the
        // screen and the gimbal under it; the screen model hangs from displayOrigin.
        main.gimbal = Go("gimbal", r).transform;
        MeshRenderer tracker = Mesh("tracker", r, 0, 0, 0, 1);
        // This replaces the unit cube that Mesh gave, making the tracker 0.3 by 0.02 by 0.02; the
        // hover box further down uses a collider of 0.3 by 0.03 by 0.03.
        tracker.localBounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.02f, 0.02f));
        main.tracker = tracker.transform;
        main.sensor = Go("sensor", main.tracker).transform;
        // DataPoints returns top left, top right, bottom left and then the bottom-middle sphere,
        // and these indexes rely on that order.
        GameObject[] data = DataPoints("", main.sensor);
        main.topleftDataPoint = data[0];
        main.toprightDataPoint = data[1];
        main.bottomleftDataPoint = data[2];
        main.midbotSphere = data[3].transform;
        main.nexusCam = Mesh("SENSE", main.tracker, 0, 0, 0, 1).gameObject;
        GameObject tracker6 = main.tracker6 = Go("Tracker6", main.tracker);
        // Tracker6 is a child of the tracker, so it moves with it; its skinned renderer gets one
        // material.
        tracker6.AddComponent<SkinnedMeshRenderer>().materials = Materials(1);
        // trackerCam gets four materials; the other meshes here get one.
        main.trackerCamMeshRenderer = Mesh("trackerCam", main.tracker, 0, 0, 0, 1, 4);

        main.displayOrigin = Go("displayOrigin", r).transform;
        main.dataOrigin = Go("dataOrigin", r).transform;
        Transform monitor, frame, corners;
        // Gives back the top left, top right and bottom left corners, and sets out the monitor,
        // its frame and the corners' shared parent.
        GameObject[] screen = ScreenModel("", main.displayOrigin, out monitor, out frame, out corners);
        main.monitorTransform = monitor;
        main.monitorFrameTransform = frame;
        main.displayCornersOrigin = corners;
        main.displayTopLeft = screen[0];
        main.displayTopRight = screen[1];
        main.displayBottomLeft = screen[2];
        // The size comes from the tracker; only the depth is the scene's.
        monitor.localScale = new Vector3(0, 0, 0.02f);
        frame.localScale = new Vector3(0.01f, 0.01f, 0.018f);

        // The same handler is stored on Main and in the static Displays field.
        main.multipleDisplayHandler = Displays = BuildMonitors(r);

        Transform ui = MakeCanvas("MainCanvas");
        main.positionCMinches = Label("positionCMinches", ui, "Position (cm)");
        // Slider ranges: X -50..50, Y -20..50, Z -30..30, pitch -45..45, width 10..300, height
        // 5..200. Each slider and its field call separate Main methods; the builder does not link
        // them to each other.
        main.sliderX = MakeSlider("sliderX", ui, -50, 50, main.OnXSliderChanged);
        main.inputFieldX = Field("inputFieldX", ui, main.OnXInputFieldChanged);
        main.sliderY = MakeSlider("sliderY", ui, -20, 50, main.OnYSliderChanged);
        main.inputFieldY = Field("inputFieldY", ui, main.OnYInputFieldChanged);
        main.sliderZ = MakeSlider("sliderZ", ui, -30, 30, main.OnZSliderChanged);
        main.inputFieldZ = Field("inputFieldZ", ui, main.OnZInputFieldChanged);
        main.sliderPitch = MakeSlider("sliderPitch", ui, -45, 45, main.OnPitchSliderChanged);
        main.inputFieldPitch = Field("inputFieldPitch", ui, main.OnPitchInputFieldChanged);
        main.displaySizeCMinches = Label("displaySizeCMinches", ui, "Display Size (cm)");
        main.sliderDisplayWidth = MakeSlider("sliderDisplayWidth", ui, 10, 300, main.OnDisplayWidthSliderChanged);
        main.inputFieldDisplayWidth = Field("inputFieldDisplayWidth", ui, main.OnDisplayWidthInputFieldChanged);
        main.sliderDisplayHeight = MakeSlider("sliderDisplayHeight", ui, 5, 200, main.OnDisplayHeightSliderChanged);
        main.inputFieldDisplayHeight = Field("inputFieldDisplayHeight", ui, main.OnDisplayHeightInputFieldChanged);
        // The metric toggle starts on and both flip toggles off. MakeToggle sets these without
        // notification, so Main's handlers are not called while the scene is built.
        main.UseMetricToggle = MakeToggle("UseMetricToggle", ui, true, main.OnToggleMetric);
        main.flipCameraToggle = MakeToggle("flipCameraToggle", ui, false, main.OnToggleFlipCamera);
        main.flipTracker6Toggle = MakeToggle("flipTracker6Toggle", ui, false, main.OnToggleFlipCamera);
        // Each button calls Main directly on click and carries its hover tip text through
        // MakeButton.
        MakeButton("Calibrate", ui, main.OnCalibrateButtonPressed, "Calibrate your gaze on the active display");
        MakeButton("Defaults", ui, main.OnDefaultsButtonPressed, "Put the tracker back to the default setup");
        MakeButton("Revert", ui, main.OnRevertAllButtonPressed, "Undo the changes since the tool opened");
        MakeButton("Commit", ui, main.CommitChanges, "Show the display area stored on the tracker");
        MakeButton("Exit", ui, main.OnExitButtonPressed, "Close the tool");
        MakeButton("Help", ui, main.OnButtonHelp, "Open the help pages");
        MakeButton("Feedback", ui, main.OnButtonSpeech, "Tell us what you think");

        // The popup is set before the popup's Awake hides it.
        var popup = tracker.gameObject.AddComponent<TrackerHoverPopup>();
        // The popup panel is placed on the main canvas, while TrackerHoverPopup sits on the
        // tracker mesh.
        popup.popup = Ui("trackerPopup", ui);
        popup.popup.sizeDelta = new Vector2(220, 60);
        Label("trackerPopupText", popup.popup, "Eye tracker: drag its handles or use the sliders to place it");

        // Gimbal handles: press, then drag.
        string[] handles = { "handleX", "handleY", "handleZ", "handlePitch" };
        // drags matches handles index for index, so handleX calls OnXDrag, handleY OnYDrag and so
        // on; all four handles share OnPointerDown.
        UnityAction<BaseEventData>[] drags = { GimbalDrag.OnXDrag, GimbalDrag.OnYDrag, GimbalDrag.OnZDrag, GimbalDrag.OnPitchDrag };
        for (int i = 0; i < handles.Length; i++)
        {
            // Offsets: handleX at x 0.2, handleY at y 0.05, handleZ at z 0.05 and handlePitch at y
            // -0.05, each of size 0.01 and under the gimbal, so they move with it. "drag handleY 0
            // 40" reaches OnPointerDown and then OnYDrag through PointerEvents.
            var events = Mesh(handles[i], main.gimbal, i == 0 ? 0.2f : 0, i == 1 ? 0.05f : i == 3 ? -0.05f : 0, i == 2 ? 0.05f : 0, 0.01f).gameObject.AddComponent<PointerEvents>();
            events.onDown.AddListener(GimbalDrag.OnPointerDown);
            events.onDrag.AddListener(drags[i]);
        }

        // The rotary origin is also given to the gimbal drag, and its ModelRotate slider spans
        // -180..180.
        var rotary = Go("rotaryCameraOrigin", r).AddComponent<RotaryCameraController>();
        GimbalDrag.rotaryCameraOrigin = rotary.transform;
        MakeSlider("ModelRotate", ui, -180, 180, rotary.OnModelRotateSliderChanged);
        var group = Go("targetGroup", rotary.transform).AddComponent<AddCornerTransformsFromMesh>();
        // The target group is given the tracker and monitor renderers and Tracker6's skinned
        // renderer.
        group.meshRenderers = new List<MeshRenderer> { tracker, monitor.GetComponent<MeshRenderer>() };
        group.skinnedMeshRenderers = new List<SkinnedMeshRenderer> { tracker6.GetComponent<SkinnedMeshRenderer>() };

        GameObject hoverBox = Go("trackerHoverBox", main.gimbal);
        // The box sits under the gimbal, so it follows the handles' moves; its cube is passed to
        // CubeThatFollowsCollider.
        hoverBox.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.03f, 0.03f);
        hoverBox.AddComponent<CubeThatFollowsCollider>().transparentCube = Mesh("transparentCube", hoverBox.transform, 0, 0, 0, 1).transform;
        var between = Go("screenTopMiddle", r).AddComponent<PositionBetween>();
        // The top left and top right corners are the two ends given to PositionBetween.
        between.a = main.displayTopLeft.transform;
        between.b = main.displayTopRight.transform;
        // trackerPointer starts 0.3 up and 0.5 back from the root and is given the tracker as the
        // transform to look at.
        Go("trackerPointer", r, 0, 0.3f, -0.5f).AddComponent<LookAt>().transformToLookAt = main.tracker;

        // Built last, as a separate root object rather than under Main.
        WebCam = BuildWebCamView();
    }

    /// <summary>The monitor overview: four slots; those beyond the displays present are hidden.</summary>
    static MultipleDisplayHandler BuildMonitors(Transform parent)
    {
        // The overview is placed 1.5 above its parent.
        var handler = Go("monitors", parent, 0, 1.5f, 0).AddComponent<MultipleDisplayHandler>();
        // The slot count is fixed at four; this builder creates all four and hides none of them
        // itself.
        handler.monitors = new HandleMonitorSelection[4];
        for (int i = 0; i < handler.monitors.Length; i++)
        {
            // Slots are named display1 to display4, so "click display2" targets the second slot.
            GameObject slot = Go("display" + (i + 1), handler.transform);
            var monitor = handler.monitors[i] = slot.AddComponent<HandleMonitorSelection>();
            monitor.displayRenderer = Mesh("screen", slot.transform, 0, 0, 0, 1);
            monitor.frameRenderer = Mesh("frame", slot.transform, 0, 0, 0, 1);
            monitor.tobiiLogo = Mesh("logo", slot.transform, 0, 0, 0, 1).transform;
            monitor.boxCollider = slot.AddComponent<BoxCollider>();
            // Each slot gets its own camera, one unit back along Z.
            monitor.localCam = Go("cam", slot.transform, 0, 0, -1).AddComponent<Camera>();
            monitor.baseColor = new Color(0.3f, 0.3f, 0.3f, 1);
            monitor.mouseOverHighlight = new Color(0.2f, 0.6f, 1, 1);
            monitor.multipleDisplayHandler = handler;
            slot.AddComponent<HandleDisplayID>();
            var scale = slot.AddComponent<SetScale>();
            scale.display = monitor.displayRenderer.transform;
            scale.displayFrame = monitor.frameRenderer.transform;
            scale.tobiiLogo = monitor.tobiiLogo;
            var events = slot.AddComponent<PointerEvents>();
            // The lambdas capture the monitor declared inside this iteration, so each slot's
            // events reach its own monitor: enter and exit switch the highlight, and click calls
            // OnDisplayClick.
            events.onEnter.AddListener(e => monitor.OnMouseOverHighlight(true));
            events.onExit.AddListener(e => monitor.OnMouseOverHighlight(false));
            events.onClick.AddListener(e => monitor.OnDisplayClick());
        }
        return handler;
    }

    /// <summary>The alternate tracker view, with its own model, sliders and fields ("webcam." names).</summary>
    static HandleWebCamVisualisation BuildWebCamView()
    {
        // The prefix keeps these names apart from Main's, so a command targets webcam.sliderX
        // rather than sliderX.
        const string p = "webcam.";
        // A separate root object, 2 along X.
        GameObject root = Go("WebCamModel", null, 2, 0, 0);
        var view = root.AddComponent<HandleWebCamVisualisation>();
        // Found by lookup, so this view is tied to an AppManager that already exists; with none,
        // the field is null.
        view.appManager = Object.FindObjectOfType<AppManager>();
        view.screenVizTransform = Go(p + "screenViz", root.transform).transform;
        Transform monitor, frame, corners;
        GameObject[] screen = ScreenModel(p, view.screenVizTransform, out monitor, out frame, out corners);
        // Unlike Main's monitor, which starts with zero width and height, this one starts at unit
        // size.
        monitor.localScale = new Vector3(1, 1, 0.02f);
        view.monitorTransform = monitor;
        view.monitorFrameTransform = frame;
        view.displayTopLeft = screen[0];
        view.displayTopRight = screen[1];
        view.displayBottomLeft = screen[2];
        view.screenCenterDataOriginTransform = Go(p + "screenCenterDataOrigin", root.transform).transform;
        view.Gimble = Go(p + "Gimble", root.transform).transform;
        view.trackerShassisOriginTransform = Go(p + "trackerChassis", view.Gimble).transform;
        view.sensor = Go(p + "sensor", view.trackerShassisOriginTransform).transform;
        GameObject[] data = DataPoints(p, view.sensor);
        view.topleftDataPoint = data[0];
        view.toprightDataPoint = data[1];
        view.bottomleftDataPoint = data[2];
        view.midbotSphere = data[3].transform;
        // This view's trackerCam is small (0.05) and, like Main's, has four materials.
        view.trackerCamMeshRenderer = Mesh(p + "trackerCam", view.trackerShassisOriginTransform, 0, 0, 0, 0.05f, 4);

        Transform ui = MakeCanvas(p + "canvas");
        // Position sliders here span -1..1.
        view.sliderX = MakeSlider(p + "sliderX", ui, -1, 1, view.OnXSliderChanged);
        view.inputFieldX = Field(p + "inputFieldX", ui, view.OnXInputFieldChanged);
        view.sliderY = MakeSlider(p + "sliderY", ui, -1, 1, view.OnYSliderChanged);
        view.inputFieldY = Field(p + "inputFieldY", ui, view.OnYInputFieldChanged);
        view.sliderZ = MakeSlider(p + "sliderZ", ui, -1, 1, view.OnZSliderChanged);
        view.inputFieldZ = Field(p + "inputFieldZ", ui, view.OnZInputFieldChanged);
        // Angles arrive as euler angles, 0..360.
        view.sliderYaw = MakeSlider(p + "sliderYaw", ui, -360, 360, view.OnYawSliderChanged);
        view.inputFieldYaw = Field(p + "inputFieldYaw", ui, view.OnYawInputFieldChanged);
        view.sliderPitch = MakeSlider(p + "sliderPitch", ui, -360, 360, view.OnPitchSliderChanged);
        view.inputFieldPitch = Field(p + "inputFieldPitch", ui, view.OnPitchInputFieldChanged);
        view.sliderRoll = MakeSlider(p + "sliderRoll", ui, -360, 360, view.OnRollSliderChanged);
        view.inputFieldRoll = Field(p + "inputFieldRoll", ui, view.OnRollInputFieldChanged);
        // Display pitch shares the -360..360 range of the other angles.
        view.sliderDisplayPitch = MakeSlider(p + "sliderDisplayPitch", ui, -360, 360, view.OnDisplayPitchSliderChanged);
        view.inputFieldDisplayPitch = Field(p + "inputFieldDisplayPitch", ui, view.OnDisplayPitchInputFieldChanged);
        // Commit calls this view's own OnCommitButtonPressed, separate from Main's Commit.
        MakeButton(p + "Commit", ui, view.OnCommitButtonPressed, "Write this view's display area to the tracker");
        return view;
    }
}
