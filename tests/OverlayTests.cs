/*
 * Checks the tool's tips, tracker popup, FPS label, quit and link buttons, the alternate
 * tracker-placement controls and the framing helpers. Each test starts the tool with
 * Harness.Start, drives it with text commands, then reads object state, GUI labels or the
 * tracker's stored display area. No state carries over, because every test starts afresh. The
 * tests that read the display area go through CommitAndWait, so each read sees a finished
 * worker-thread write.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Jobs 12 to 14: tips and overlays, the alternate tracker view, the framing helpers.</summary>
public class OverlayTests
{
    /// <summary>
    /// Reads the object's own activeSelf flag, not whether it is active in the hierarchy.
    /// </summary>
    static bool Shown(string name) => Harness.Object(name).activeSelf;

    static Transform T(string name) => Harness.Object(name).transform;

    [Fact]
    public void TipPopupAndFpsCounterShowAndHide()
    {
        Harness.Start();
        // The FPS label reads 60, so 25 frames are about 0.42 s and 35 frames about 0.58 s. The
        // tip therefore appears between the two checks, after half a second.
        Harness.Run("enter Calibrate", "frames 25");
        Assert.False(Shown("tipWindow"));
        Harness.Run("frames 10");
        Assert.True(Shown("tipWindow"));
        Assert.Equal("Calibrate your gaze on the active display", Harness.Object("tipText").GetComponent<TextMeshProUGUI>().text);
        // Leaving the target hides the tip at once, with no frames run.
        Harness.Run("exit Calibrate");
        Assert.False(Shown("tipWindow"));

        Harness.Run("mouse 500 400", "enter tracker");
        Assert.True(Shown("trackerPopup"));
        // It stays hideDelay (0.3 s) after the pointer leaves, so it can be reached.
        Harness.Run("mouse 900 700", "exit tracker", "frames 10");
        Assert.True(Shown("trackerPopup"));
        // The 10 frames above are about 0.17 s, still inside the 0.3 s hideDelay. These 15 more
        // bring the total to about 0.42 s, which is past it.
        Harness.Run("frames 15");
        Assert.False(Shown("trackerPopup"));

        // The 40 frames let the counter produce a reading before the labels are read.
        Harness.Run("key ctrl+f", "frames 40");
        Assert.Equal(new[] { "FPS: 60" }, EngineLoop.GuiLabels);
        // The second Ctrl+F removes the label at once, with no frames run.
        Harness.Run("key ctrl+f");
        Assert.Empty(EngineLoop.GuiLabels);
    }

    [Fact]
    public void TipLeftBeforeHalfASecondNeverShows()
    {
        Harness.Start();
        // 20 frames are about 0.33 s, short of half a second. The 40 frames after leaving show
        // that the pending tip is dropped, not merely delayed.
        Harness.Run("enter Help", "frames 20", "exit Help", "frames 40");

        Assert.False(Shown("tipWindow"));
    }

    [Theory]
    [InlineData("key escape")]
    [InlineData("click Exit")]
    public void EscapeAndExitQuit(string command)
    {
        Harness.Start();
        Harness.Run(command);

        // Quitting is read back from the engine loop's flag.
        Assert.True(EngineLoop.QuitRequested);
    }

    [Theory]
    [InlineData("Help", "https://help.vendor.example/articles/setup/")]
    [InlineData("Feedback", "https://feedback.vendor.example/survey/")]
    public void HelpAndFeedbackOpenTheirAddresses(string button, string url)
    {
        Harness.Start();

        // The click's printed output carries the opened address after an "OpenURL: " prefix.
        Assert.Contains("OpenURL: " + url, Harness.Run("click " + button));
    }

    /// <summary>
    /// The write runs on a worker thread and a Commit made while one is in flight is dropped, so
    /// the write in flight ends before the click, and the Commit's own write before the read.
    /// </summary>
    static float[] CommitAndWait()
    {
        Harness.WaitForWrite();
        Harness.Run("click webcam.Commit");
        Harness.WaitForWrite();
        // Clone keeps the values as they were read, whatever later writes do to the stored array.
        return (float[])Harness.Tracker.displayArea.topLeft.Clone();
    }

    [Fact]
    public void WebCamSliderMove_CommitWritesTheDisplayAreaToTheTracker()
    {
        Harness.Start();
        // The first Commit gives a baseline written from the unchanged model, so only the slider's
        // effect is compared.
        float[] before = CommitAndWait();
        Harness.Run("slider webcam.sliderY 0.05");
        float[] after = CommitAndWait();

        // The tracker, tilted 20 degrees, sits 5.26 cm higher, so the screen's top is lower in its frame.
        Assert.Equal(0.05f, T("webcam.Gimble").localPosition.y, 4);
        // Worked: 52.56 × cos 20° ≈ 49.4 mm. The top-left y must fall by that much, within ±1 mm.
        Assert.InRange(before[1] - after[1] - 52.56f * Mathf.Cos(20 * Mathf.Deg2Rad), -1f, 1f);
        // The x value must agree to one decimal place, because the slider moves the model only
        // vertically.
        Assert.Equal(before[0], after[0], 1);
    }

    /// <summary>Axis 0..2 is the local position, 3..5 the local euler angles.</summary>
    [Theory]
    [InlineData("slider webcam.sliderX 0.1", "Gimble", 0, 0.1f)]
    [InlineData("slider webcam.sliderY 0.2", "Gimble", 1, 0.2f)]
    [InlineData("slider webcam.sliderZ 0.3", "Gimble", 2, 0.3f)]
    [InlineData("slider webcam.sliderPitch 20", "Gimble", 3, 20f)]
    [InlineData("slider webcam.sliderYaw 30", "Gimble", 4, 30f)]
    [InlineData("slider webcam.sliderRoll 40", "Gimble", 5, 40f)]
    [InlineData("slider webcam.sliderDisplayPitch 15", "screenViz", 3, 15f)]
    [InlineData("type webcam.inputFieldX 0.1", "Gimble", 0, 0.1f)]
    [InlineData("type webcam.inputFieldY 0.2", "Gimble", 1, 0.2f)]
    [InlineData("type webcam.inputFieldZ 0.3", "Gimble", 2, 0.3f)]
    [InlineData("type webcam.inputFieldPitch 20", "Gimble", 3, 20f)]
    [InlineData("type webcam.inputFieldYaw 30", "Gimble", 4, 30f)]
    [InlineData("type webcam.inputFieldRoll 40", "Gimble", 5, 40f)]
    [InlineData("type webcam.inputFieldDisplayPitch 15", "screenViz", 3, 15f)]
    public void WebCamControlsMoveTheModel_AndShowInTheirPartner(string command, string target, int axis, float value)
    {
        Harness.Start();
        Harness.Run(command);

        Transform t = T("webcam." + target);
        // localEulerAngles come back in 0..360, so the data uses only positive angles.
        Vector3 v = axis < 3 ? t.localPosition : t.localEulerAngles;
        // axis % 3 picks x, y or z of the chosen vector. For example, axis 4 picks the euler y,
        // which is the yaw.
        Assert.Equal(value, new[] { v.x, v.y, v.z }[axis % 3], 3);
        string[] w = command.Split(' ');
        // A slider move must show its exact text in the input field of the same suffix. Typing
        // must in turn set the matching slider.
        if (w[0] == "slider")
        {
            Assert.Equal(w[2], Harness.Field(w[1].Replace("slider", "inputField")));
        }
        else
        {
            Assert.Equal(value, Harness.Slider(w[1].Replace("inputField", "slider")), 3);
        }
    }

    /// <summary>
    /// Two x values times two y values times min and max z give eight corners.
    /// </summary>
    static Vector3[] Corners(Bounds b)
    {
        var corners = new List<Vector3>();
        foreach (float x in new[] { b.min.x, b.max.x })
        {
            foreach (float y in new[] { b.min.y, b.max.y })
            {
                corners.AddRange(new[] { new Vector3(x, y, b.min.z), new Vector3(x, y, b.max.z) });
            }
        }
        return corners.ToArray();
    }

    [Fact]
    public void FramingHelpersFollowTheModel()
    {
        Harness.Start();
        Harness.Run("slider sliderX 20", "slider sliderDisplayWidth 80", "slider ModelRotate 45", "frames 60");
        // The hover box is resized directly, and the next frame must copy its size into the
        // transparent cube's scale.
        Harness.Object("trackerHoverBox").GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.1f, 0.2f);
        Harness.Run("frames 1");

        // The target group holds each mesh's eight bounding-box corners.
        Vector3[] members = Harness.Object("targetGroup").GetComponent<CinemachineTargetGroup>().m_Targets.Select(m => m.target.position).ToArray();
        // Three renderers give 3 × 8 = 24 corners, which are matched against the target group
        // regardless of order.
        Vector3[] corners = new[] { "tracker", "monitor" }.SelectMany(n => Corners(Harness.Object(n).GetComponent<MeshRenderer>().bounds))
            .Concat(Corners(Harness.Object("Tracker6").GetComponent<SkinnedMeshRenderer>().bounds)).ToArray();
        Assert.Equal(24, members.Length);
        Assert.All(corners, c => Assert.Contains(members, m => (m - c).magnitude < 1e-4f));

        Assert.Equal(new Vector3(0.5f, 0.1f, 0.2f), T("transparentCube").localScale);
        Assert.Equal((T("displayTopLeft").position + T("displayTopRight").position) / 2, T("screenTopMiddle").position);
        Vector3 toTracker = (T("tracker").position - T("trackerPointer").position).normalized;
        // Pointing straight at the tracker means forward equals the unit vector towards it.
        Assert.True((T("trackerPointer").forward - toTracker).magnitude < 1e-4f, "the pointer looks at the tracker");

        // SetScale insets the overview screen by the gap and frame, and sizes the logo to half its height.
        Transform screen = T("display1").Find("screen"), frame = T("display1").Find("frame"), logo = T("display1").Find("logo");
        // display1's screen keeps 0.527 − 0.04 even after the width slider moved to 80. Its frame
        // is 0.02 wider.
        Assert.Equal(0.527f - 0.04f, screen.localScale.x, 3);
        Assert.Equal(screen.localScale.x + 0.02f, frame.localScale.x, 4);
        Assert.Equal(screen.localScale.y / 2, logo.localScale.y, 4);
    }
}
