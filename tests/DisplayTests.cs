/*
 * Checks how the setup scene maps displays to the tracker's display id and display area. Clicking
 * a monitor in the overview moves the main camera and rewrites the stored id, and the flip toggle
 * rolls the camera, turns the tracker model and stores a flip key. Ctrl+W saves the area and
 * Ctrl+R restores it. The id is a base name, optionally followed by "##" and "#"-separated
 * key:value pairs, and the static StreamEngineDeviceSingleton helpers that parse and rebuild it
 * are tested directly.
 */
using System.IO;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 6 (monitors), job 7 (camera flip), job 8 (Ctrl+W / Ctrl+R) and the display id and area rules.</summary>
public class DisplayTests
{
    static HandleMonitorSelection Monitor(int no) => Harness.Object("display" + no).GetComponent<HandleMonitorSelection>();

    [Fact]
    public void TheOverviewShowsAMonitorPerDisplayAndAClickMakesItsDisplayActive()
    {
        // The stored id names the left monitor, so display 1 starts active, and its flip:2 key
        // must survive the change of monitor.
        Harness.Start(h => h.trackers[0].displayId = "Left monitor##flip:2");

        Assert.Equal("Right monitor", Monitor(2).GetComponent<HandleDisplayID>().GetDisplayID());
        Assert.Equal(0.663f, Monitor(2).GetComponent<SetScale>().Get().x, 0.001f);
        Assert.False(Harness.Object("display3").activeSelf);
        // The active monitor's display renderer is off, so after the click the two monitors swap
        // states.
        Assert.False(Monitor(1).displayRenderer.enabled);

        Harness.Run("enter display2");
        Assert.Equal(Monitor(2).mouseOverHighlight, Monitor(2).frameRenderer.material.color);

        Harness.Run("click display2");

        Assert.True(Monitor(1).displayRenderer.enabled);
        Assert.False(Monitor(2).displayRenderer.enabled);
        Assert.Equal(1, Camera.main.targetDisplay);
        // Only the base changes; the flip key is carried over.
        Assert.Equal("Right monitor##flip:2", Harness.Tracker.displayId);

        Harness.Run("click Defaults");

        Assert.Equal(0, Camera.main.targetDisplay);
        Assert.Equal("Left monitor##flip:2", Harness.Tracker.displayId);
    }

    [Fact]
    public void TheIdStoredOnTheTrackerSelectsItsMonitorAtStart()
    {
        Harness.Start(h => h.trackers[0].displayId = "Right monitor");

        Assert.Equal(1, Camera.main.targetDisplay);
        Assert.False(Monitor(2).displayRenderer.enabled);
        Assert.True(Monitor(1).displayRenderer.enabled);
    }

    [Fact]
    public void TheFlipToggleFlipsTheCameraAndTheTracker6ModelAndStoresIt()
    {
        Harness.Start();

        // Turning the camera toggle on sets roll 1 and writes flip:1 into the id. It also turns on
        // the tracker toggle, which rotates the model 180 degrees about z.
        Harness.Run("toggle flipCameraToggle on");

        Assert.Equal(1, Hardware.Current.flipCamera.roll);
        Assert.Equal("Left monitor##flip:1", Harness.Tracker.displayId);
        Assert.True(Harness.Object("flipTracker6Toggle").GetComponent<Toggle>().isOn);
        Assert.Equal(180f, Scenes.Setup.tracker6.transform.localEulerAngles.z, 0.01f);
    }

    [Fact]
    public void ARefusedRollPutsTheTogglesBack()
    {
        Harness.Start();
        // With no flip camera the roll is refused, so the toggle returns to off and neither the id
        // nor the model changes.
        Hardware.Current.flipCamera.present = false;

        Harness.Run("toggle flipCameraToggle on");

        Assert.False(Harness.Object("flipCameraToggle").GetComponent<Toggle>().isOn);
        Assert.Equal("Left monitor", Harness.Tracker.displayId);
        Assert.Equal(0f, Scenes.Setup.tracker6.transform.localEulerAngles.z, 0.01f);
    }

    [Theory]
    [InlineData("Left monitor##flip:1", true, 2, true, 1)]
    [InlineData("Left monitor", true, 1, true, 1)]
    [InlineData("Left monitor", true, 2, false, 2)]
    [InlineData("Left monitor##flip:1", false, 2, false, 2)]
    public void AtStartAStoredFlipWinsOverTheCamerasRoll(string displayId, bool camera, int roll, bool flipped, int rollAfter)
    {
        // A stored flip applies only when the camera is present, and then it sets the roll (2
        // becomes 1). With no stored flip, roll 1 counts as flipped and roll 2 as not. With no
        // camera the toggle is hidden and the roll is left as it was.
        Harness.Start(h =>
        {
            h.trackers[0].displayId = displayId;
            h.flipCamera.present = camera;
            h.flipCamera.roll = roll;
        });

        Assert.Equal(camera, Harness.Object("flipCameraToggle").activeSelf);
        Assert.Equal(flipped, Harness.Object("flipTracker6Toggle").GetComponent<Toggle>().isOn);
        Assert.Equal(flipped ? 180f : 0f, Scenes.Setup.tracker6.transform.localEulerAngles.z, 0.01f);
        Assert.Equal(rollAfter, Hardware.Current.flipCamera.roll);
    }

    [Fact]
    public void CtrlWSavesTheDisplayAreaAndCtrlRWritesItBackAndReloadsMain()
    {
        Harness.Start();
        // savedX is the area before any edit, and Ctrl+R must bring it back after the slider has
        // moved it.
        float savedX = Harness.Tracker.displayArea.topLeft[0];

        Harness.Run("key ctrl+w");
        Assert.Contains("top_left_mm_xyz", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "displayArea.json")));
        Harness.Run("slider sliderX 10");
        Harness.FramesWithWrites(120);
        Main first = Scenes.Setup;

        Harness.Run("key ctrl+r", "frames 60");

        // Ctrl+R loads a new Main, whose X field starts at 0.
        Assert.NotSame(first, Scenes.Setup);
        Assert.Equal(savedX, Harness.Tracker.displayArea.topLeft[0], 0.1f);
        Assert.Equal(0f, float.Parse(Harness.Field("inputFieldX")));
    }

    [Theory]
    [InlineData("MON##b:2#flip:1", "MON", "1")]
    [InlineData("MON", "MON", null)]
    [InlineData("", "", null)]
    [InlineData("MON##flip#:3", "MON", null)]
    [InlineData("MON##flip:1#flip:a:b", "MON", "a:b")]
    public void TheDisplayIdSplitsIntoABaseAndKeyValues(string displayId, string displayIdBase, string flip)
    {
        // "##" splits the base from the keys. "flip" without a colon and ":3" with an empty key
        // give no flip. A repeated key takes its last value, split at the first colon only, so
        // "a:b" stays whole.
        Assert.Equal(displayIdBase, StreamEngineDeviceSingleton.GetDisplayIdBase(displayId));
        Assert.Equal(flip, StreamEngineDeviceSingleton.GetDisplayIdValue(displayId, "flip"));
    }

    [Theory]
    [InlineData("MON##b:2", "1", "MON##b:2#flip:1")]
    [InlineData("MON##z:1", "2", "MON##flip:2#z:1")]
    [InlineData("MON##flip:1", "", "MON")]
    public void SettingAValueRebuildsTheIdInKeyOrder(string displayId, string flip, string result)
    {
        // Keys are rebuilt in sorted order (b, flip, z), and an empty value removes its key,
        // dropping "##" when no keys remain.
        Assert.Equal(result, StreamEngineDeviceSingleton.SetDisplayIdValue(displayId, "flip", flip));
    }

    [Theory]
    [InlineData("A##flip:1", "B", "B##flip:1")]
    [InlineData("A##flip:1#x:2", "A", "A##flip:1#x:2")]
    [InlineData("A##flip:1", "A##x:3", "A##x:3")]
    [InlineData("A", "B", "B")]
    public void SetDisplayIdKeepsTheStoredIdOrCarriesTheFlipOver(string stored, string given, string written)
    {
        Harness.Start(h => h.trackers[0].displayId = stored);

        // A new base keeps the stored keys (B##flip:1), and the same base leaves the stored id
        // whole. A given id with keys of its own is written as given, without the stored flip.
        Harness.Device.SetDisplayId(given);

        Assert.Equal(written, Harness.Tracker.displayId);
    }

    [Theory]
    [InlineData(260, 300, -50, 0.52f, 0.2943f, -29.78f, "52")]
    [InlineData(20, 40, 0, 0.04f, 0.03f, -20f, "52.7")]
    public void TheDisplaySizeAndAngleComeFromTheCorners(float halfWidth, float top, float topZ, float width, float height, float angle, string widthShown)
    {
        Harness.Start(h =>
        {
            h.trackers[0].displayArea.topLeft = new[] { -halfWidth, top, topZ };
            h.trackers[0].displayArea.topRight = new[] { halfWidth, top, topZ };
            h.trackers[0].displayArea.bottomLeft = new[] { -halfWidth, 10, 0 };
        });

        // Width is topRight minus topLeft: 520 mm, so 0.52 m. Height is the distance from topLeft
        // to bottomLeft: sqrt(290² + 50²), about 294.3 mm.
        Vector2 size = Harness.Device.GetDisplayAreaInMeters();
        Assert.Equal(width, size.x, 0.0001f);
        Assert.Equal(height, size.y, 0.0001f);
        // An upright area gives -20 degrees, and a top leaning 50 mm over 290 mm of height adds
        // atan(50/290), about 9.78 degrees, for -29.78.
        Assert.Equal(angle, Harness.Device.GetTrackerAngleFromTracker(), 0.01f);
        // The field shows the width in centimetres: 52 for 0.52 m, but 52.7 for the 4 cm area.
        Assert.Equal(widthShown, Harness.Field("inputFieldDisplayWidth"));
    }
}
