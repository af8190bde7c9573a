/*
 * Checks how the tracker's setup is read into the main panel, how sliders and input fields edit
 * it, and how Defaults, Revert, Commit and the unit toggle act. Each test starts from a fresh
 * Harness.Start. Shown parses the six input fields in the order of Fields. Area flattens the
 * stored display area into nine numbers: topLeft, topRight, bottomLeft, with x at indices 0, 3 and
 * 6. Tests that change the model run frames through Harness.FramesWithWrites, so each display-area
 * write ends before the next frame, since a write asked for during another is dropped.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 3 (read setup), job 4 (edit setup) and job 5 (Defaults, Revert, Commit, units).</summary>
public class SetupTests
{
    /// <summary>
    /// The order is x, y, z, pitch, width, height, and expected arrays are compared with Shown by
    /// this index.
    /// </summary>
    static readonly string[] Fields = { "inputFieldX", "inputFieldY", "inputFieldZ", "inputFieldPitch", "inputFieldDisplayWidth", "inputFieldDisplayHeight" };

    /// <summary>
    /// Parsing uses the invariant culture, so "1.45" reads the same on any machine.
    /// </summary>
    static float[] Shown() => Fields.Select(f => float.Parse(Harness.Field(f), CultureInfo.InvariantCulture)).ToArray();

    static float[] Area() => Harness.Tracker.displayArea.topLeft.Concat(Harness.Tracker.displayArea.topRight).Concat(Harness.Tracker.displayArea.bottomLeft).ToArray();

    static void AssertClose(float[] expected, float[] actual, float tolerance)
    {
        // Values are paired by index, and the tolerance is an absolute difference.
        Assert.All(expected.Zip(actual), pair => Assert.Equal(pair.First, pair.Second, tolerance));
    }

    [Fact]
    public void MainShowsTheTrackersSetupAndItsModel()
    {
        Harness.Start();

        // Start values are in centimetres and degrees. The width 52.7 matches the monitor model's
        // x scale of 0.527 m.
        AssertClose(new[] { 0f, 1.45f, -1.11f, -5f, 52.7f, 29.64f }, Shown(), 0.001f);
        Assert.True(Scenes.Setup.tracker6.activeSelf);
        Assert.False(Scenes.Setup.nexusCam.activeSelf);
        Assert.False(Scenes.Setup.tracker.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(0.527f, Scenes.Setup.monitorTransform.localScale.x, 0.001f);
    }

    [Theory]
    [InlineData("Tracker 6", "M", "S", true, false)]
    [InlineData("X", "desk TRACKER 6", "S", true, false)]
    [InlineData("X", "M", "tracker 6-01", true, false)]
    [InlineData("SENSE", "M", "S", false, true)]
    [InlineData("X", "M", "S", false, false)]
    public void TheModelShownMatchesTheDevice(string name, string model, string serial, bool tracker6, bool sense)
    {
        Harness.Start(h =>
        {
            h.trackers[0].name = name;
            h.trackers[0].deviceInfo.model = model;
            h.trackers[0].deviceInfo.serial_number = serial;
        });

        Assert.Equal(tracker6, Scenes.Setup.tracker6.activeSelf);
        // The flip toggle appears only with the Tracker 6 model.
        Assert.Equal(tracker6, Harness.Object("flipTracker6Toggle").activeSelf);
        Assert.Equal(sense, Scenes.Setup.nexusCam.activeSelf);
        Assert.Equal(!tracker6 && !sense, Scenes.Setup.tracker.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void MovingASliderMovesTheModelAndWritesTheDisplayAreaToTheTracker()
    {
        Harness.Start();
        float[] before = Area();

        Harness.Run("slider sliderX 10");
        Harness.FramesWithWrites(120);

        // 10 cm on the slider puts the gimbal at −0.1 m, with the sign flipped. Every corner's x
        // falls by 100 mm.
        Assert.Equal("10", Harness.Field("inputFieldX"));
        Assert.Equal(-0.1f, Scenes.Setup.gimbal.localPosition.x, 0.0001f);
        // i % 3 == 0 selects the x of each of the three corners.
        AssertClose(before.Select((v, i) => i % 3 == 0 ? v - 100 : v).ToArray(), Area(), 0.1f);
    }

    [Fact]
    public void EditingThePositionOrWidthLeavesTheScreensTiltAsItWas()
    {
        Harness.Start();
        float[] before = Area();

        for (int i = 1; i <= 10; i++)
        {
            // Even i moves x and odd i sets the width to 51, 53 and so on up to 59, with 20 frames
            // of writes after each edit.
            Harness.Run(i % 2 == 0 ? $"slider sliderX {i}" : $"slider sliderDisplayWidth {50 + i}");
            Harness.FramesWithWrites(20);
        }

        // Skip(1).Take(2) is topLeft's y and z. These must not drift over ten position and width
        // writes.
        AssertClose(before.Skip(1).Take(2).ToArray(), Area().Skip(1).Take(2).ToArray(), 0.001f);
    }

    [Theory]
    [InlineData("inputFieldX", "12,5", "sliderX", 12.5f)]
    [InlineData("inputFieldX", "abc", "sliderX", 0f)]
    [InlineData("inputFieldY", "", "sliderY", 0f)]
    public void TypedTextIsParsedIntoTheSlider(string field, string text, string slider, float value)
    {
        Harness.Start();

        Harness.Run("type " + field + " " + text);

        Assert.Equal(value, Harness.Slider(slider), 0.001f);
    }

    [Theory]
    [InlineData("90", 45f)]
    [InlineData("abc", -5f)]
    public void TypedPitchIsClampedAndUnparsablePitchIgnored(string text, float pitch)
    {
        Harness.Start();

        Harness.Run("type inputFieldPitch " + text, "frames 120");

        Assert.Equal(pitch, Harness.Slider("sliderPitch"), 0.001f);
        // DeltaAngle maps the 0..360 euler angle to −180..180, so −5 compares as −5 and not 355.
        Assert.Equal(pitch, Mathf.DeltaAngle(0, Scenes.Setup.gimbal.localEulerAngles.x), 0.01f);
    }

    [Theory]
    [InlineData("inputFieldDisplayWidth", "1000", 0, 3000f)]
    [InlineData("inputFieldDisplayHeight", "1", 1, 50f)]
    public void TypedSizesAreClampedForTheModel(string field, string text, int axis, float millimetres)
    {
        Harness.Start();

        Harness.Run("type " + field + " " + text);
        Harness.FramesWithWrites(240);

        var area = Harness.Tracker.displayArea;
        Vector3 topLeft = new Vector3(area.topLeft[0], area.topLeft[1], area.topLeft[2]);
        // Axis 0 measures the top edge, topLeft to topRight. Axis 1 measures the left edge,
        // topLeft to bottomLeft.
        Vector3 other = axis == 0 ? new Vector3(area.topRight[0], area.topRight[1], area.topRight[2]) : new Vector3(area.bottomLeft[0], area.bottomLeft[1], area.bottomLeft[2]);
        Assert.Equal(millimetres, Vector3.Distance(topLeft, other), 0.5f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RevertPutsBackWhatWasShownAtStartAndDefaultsGivesZerosAndDisplayZero(bool metric)
    {
        Harness.Start();
        if (!metric)
        {
            // With the toggle off before the reads, both the shown values and the edits are in
            // inches.
            Harness.Run("toggle UseMetricToggle off");
        }
        float[] shown = Shown();
        float[] area = Area();

        Harness.Run("type inputFieldX 20", "type inputFieldY 7", "type inputFieldZ 3", "type inputFieldPitch 10", "type inputFieldDisplayHeight 40");
        Harness.FramesWithWrites(120);
        Harness.Run("click Revert");
        Harness.FramesWithWrites(240);

        AssertClose(shown, Shown(), 0.011f);
        AssertClose(area, Area(), 0.1f);

        // Worked: in inches the default width is 52.7 × 0.393701 ≈ 20.75.
        Harness.Run("click Defaults", "frames 240");

        float inch = metric ? 1 : 0.393701f;
        AssertClose(new[] { 0, 0, 0, 0, 52.7f * inch, 29.64f * inch }, Shown(), 0.011f);
        Assert.Equal(0.527f, Scenes.Setup.monitorTransform.localScale.x, 0.001f);
    }

    [Fact]
    public void CommitPlacesTheDataPointsAtTheStoredArea()
    {
        Harness.Start();
        Harness.Run("slider sliderY 20");
        Harness.FramesWithWrites(120);

        string output = Harness.Run("click Commit");

        Assert.Contains("COMMIT CHANGES", output);
        // The data point's local y is topLeft's y in millimetres divided by 1000, which gives
        // metres.
        Assert.Equal(Harness.Tracker.displayArea.topLeft[1] / 1000, Scenes.Setup.topleftDataPoint.transform.localPosition.y, 0.0001f);
    }

    [Fact]
    public void TheUnitToggleConvertsTheFieldsAndIsRememberedAtTheNextStart()
    {
        // Both starts share this folder, and that is where the unit choice is kept.
        string data = Harness.NewFolder();
        Harness.Start(dataPath: data);

        Harness.Run("toggle UseMetricToggle off");

        // 52.7 cm × 0.393701 ≈ 20.748, shown as "20.75".
        Assert.Equal("20.75", Harness.Field("inputFieldDisplayWidth"));
        Assert.Equal("Display Size (in)", Harness.Object("displaySizeCMinches").GetComponent<Text>().text);

        // The second start resets the engine and process state but reuses the data folder.
        Harness.Start(dataPath: data);

        Assert.False(Harness.Object("UseMetricToggle").GetComponent<Toggle>().isOn);
        Assert.Equal("20.75", Harness.Field("inputFieldDisplayWidth"));
        Assert.Equal("Position (in)", Harness.Object("positionCMinches").GetComponent<Text>().text);
    }
}
