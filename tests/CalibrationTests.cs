/*
 * Drives the calibration scene and the device's calibration routines through Harness commands and
 * EngineLoop frames, then reads back scene objects, log lines and the simulated tracker's stored
 * points. Calibration work runs on other threads, so steps that wait on it go through FramesUntil,
 * which pumps frames for up to 3 s. RunRoutine builds on FramesUntil: it starts a device coroutine
 * and returns the success flag that the coroutine sets. Each test begins with Harness.Start, in
 * some tests after editing the tracker setup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tobii;
using UnityEngine;
using Xunit;

/// <summary>Jobs 10 and 11: the calibration scene and the calibration calls.</summary>
public class CalibrationTests
{
    static Transform Stimulus => Harness.Object("StimulusPoint").transform;

    static bool LightOn => Harness.Object("StimulusPoint").GetComponent<Light>().enabled;

    /// <summary>
    /// Projects the stimulus through the main camera, so x and y are pixels with y counted up from
    /// the bottom, the same convention the mouse commands use.
    /// </summary>
    static Vector3 OnScreen => Camera.main.WorldToScreenPoint(Stimulus.position);

    /// <summary>Runs frames until done holds (the calibration work runs on other threads), 3 s at most.</summary>
    internal static void FramesUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // The timeout ends the loop without failing, so callers that need the condition must
        // assert it afterwards, as RunRoutine does.
        while (!done() && clock.ElapsedMilliseconds < 3000)
        {
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// The prefix "Error: Calibration error: " is 26 characters long, so Substring(26) leaves only
    /// the code, for example TOBII_ERROR_CALIBRATION_BUSY.
    /// </summary>
    static string[] CalibrationErrors() => EngineLoop.LogLines
        .Where(l => l.StartsWith("Error: Calibration error: ")).Select(l => l.Substring(26)).ToArray();

    [Fact]
    public void CalibrateOpensOnActiveDisplay_ClickPlacesStimulus_GazeLightsIt()
    {
        Harness.Start();
        Harness.Run("click display2", "click Calibrate", "frames 5");
        Assert.Equal(new[] { "GazeCalibration" }, EngineLoop.LoadedScenes);
        // targetDisplay counts from zero, so 1 is display2, the one clicked above.
        Assert.Equal(1, Camera.main.targetDisplay);

        // Display 2 is 2560 x 1440: (2000, 1200) up from the bottom is gaze (0.78125, 1/6) down from the top.
        Harness.Run("mouse 2000 1200 click", "gaze 0.78125 0.1666667", "frames 2");
        Assert.Equal(2000f, OnScreen.x, 1);
        Assert.Equal(1200f, OnScreen.y, 1);
        Assert.True(LightOn);
        Harness.Run("gaze 0.5 0.5", "frames 2");
        Assert.False(LightOn);
    }

    [Theory]
    [InlineData("gaze 0.54 0.2", true)]
    [InlineData("gaze 0.5 0.8", false)]
    [InlineData("gaze 0.6 0.2", false)]
    [InlineData("gaze off", false)]
    public void LightIsOnOnlyWhileGazeIsWithinRadius(string gaze, bool on)
    {
        Harness.Start();
        // On a 1920 x 1080 display the click at (960, 864) and the gaze (0.5, 0.2) are the same
        // point (960/1920, 1 - 864/1080), so the light starts on. The cases then move the gaze
        // 0.04 or 0.1 sideways, 0.6 down, or off, and only the 0.04 move stays lit.
        Harness.Run("click Calibrate", "frames 5", "mouse 960 864 click", "gaze 0.5 0.2", "frames 2");
        Assert.True(LightOn);

        Harness.Run(gaze, "frames 2");
        Assert.Equal(on, LightOn);
    }

    [Fact]
    public void ClickOverButtonLeavesStimulus_LeavingTheButtonPlacesAgain()
    {
        Harness.Start();
        // While the pointer is over the Recalibrate button, the click at (1500, 900) leaves the
        // stimulus where the first click put it.
        Harness.Run("click Calibrate", "frames 5", "mouse 300 200 click", "enter Recalibrate", "mouse 1500 900 click");
        Assert.Equal(300f, OnScreen.x, 1);
        Assert.Equal(200f, OnScreen.y, 1);

        Harness.Run("exit Recalibrate", "mouse 1500 900 click");
        Assert.Equal(1500f, OnScreen.x, 1);
        Assert.Equal(900f, OnScreen.y, 1);
    }

    /// <summary>The box is 7 cm wide on screen: 7 cm in pixels over 383.51, the pixels of the unit box.</summary>
    [Theory]
    [InlineData(263.5f, 1920 / 52.7f)]
    [InlineData(20f, 92.54f / 2.54f)]
    public void EffectsRun_AndTheBoxIsSizedInCentimetres(float halfWidthMm, float pixelsPerCm)
    {
        // Only the x of the corners changes, so the area is 2 x halfWidthMm wide: 263.5 mm gives
        // 52.7 cm across 1920 pixels.
        Harness.Start(h =>
        {
            var area = h.trackers[0].displayArea;
            area.topLeft[0] = area.bottomLeft[0] = -halfWidthMm;
            area.topRight[0] = halfWidthMm;
        });
        Harness.Run("click Calibrate", "frames 2");
        // Color is a struct, so this holds the sprite's alpha two frames in, and the range check
        // below tests that moment, not the state after 60 frames.
        Color sprite = Harness.Object("sprite").GetComponent<SpriteRenderer>().color;
        Stimulus.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        Harness.Run("frames 60");

        Assert.False(Harness.Object("cluster1").transform.localRotation == Quaternion.identity, "the cluster spins");
        Assert.InRange(Harness.Object("Bean2").transform.localPosition.z, 0.9f, 1f);
        Assert.InRange(sprite.a, 0.9f, 0.99f);
        Assert.Null(Harness.Object("FadeSprite"));
        Assert.Equal(1.5f, Harness.Object("StimulusHalo").transform.localScale.x, 3);
        // Both cases work out to about 36.43 pixels per cm (1920/52.7 and 92.54/2.54), so the 4 cm
        // wide area gets the same box as the 52.7 cm one: 7 x 36.43 / 383.51 is about 0.665.
        Assert.Equal(7 * pixelsPerCm / 383.51f, Harness.Object("cmBox").transform.localScale.x, 3);
    }

    /// <summary>
    /// Keys A, space, B, C. Without a licence file CalibrationFlow cannot be made; with one the
    /// licence is refused, so nothing starts and each later step reports it. With the only tracker
    /// unplugged, the start fails to connect and the later steps still answer.
    /// </summary>
    [Theory]
    [InlineData(false, false, new string[0])]
    [InlineData(true, false, new[] { "TOBII_ERROR_INSUFFICIENT_LICENSE", "TOBII_ERROR_CALIBRATION_NOT_STARTED", "TOBII_ERROR_CALIBRATION_NOT_STARTED", "TOBII_ERROR_CALIBRATION_BUSY" })]
    [InlineData(true, true, new[] { "TOBII_ERROR_INVALID_PARAMETER", "TOBII_ERROR_CALIBRATION_NOT_STARTED", "TOBII_ERROR_CALIBRATION_NOT_STARTED", "TOBII_ERROR_CALIBRATION_BUSY" })]
    public void CalibrationKeysStopAtTheLicence(bool licenceFile, bool unplugged, string[] errors)
    {
        string data = Harness.NewFolder();
        if (licenceFile)
        {
            Directory.CreateDirectory(Path.Combine(data, "Resources"));
            File.WriteAllText(Path.Combine(data, "Resources", "se_license_key.txt"), "not a key");
        }
        // Removing the second tracker leaves one, so "unplug" disconnects the only device.
        Harness.Start(h => h.trackers.RemoveAt(1), data);
        Harness.Run("click Calibrate", "frames 5", unplugged ? "unplug" : "frames 1");
        string[] keys = { "a", "space", "b", "c" };
        for (int i = 0; i < keys.Length; i++)
        {
            Harness.Run("key " + keys[i]);
            // Waits for this key's error, capped at the expected count, so with no expected errors
            // it returns at once. The lambda reads i during the same iteration, so it sees the
            // current key.
            FramesUntil(() => CalibrationErrors().Length >= Math.Min(i + 1, errors.Length));
        }

        Assert.Equal(errors, CalibrationErrors());
        Assert.Equal(!licenceFile, EngineLoop.LogLines.Any(l => l.Contains("NullReferenceException") && l.Contains("RealCalibration.Start")));
        Assert.Equal(licenceFile && !unplugged, EngineLoop.LogLines.Any(l => l.StartsWith("Error: SE license validation error=")));
        // In no case may a key store a calibration point.
        Assert.Empty(Harness.Tracker.calibration);
    }

    static bool RunRoutine(Func<ReferenceBool, IEnumerator> routine)
    {
        var success = new ReferenceBool(false);
        bool done = false;
        // Then sets done only after the routine has run to its end, so done marks completion, not
        // start.
        Harness.Device.StartCoroutine(Then(routine(success), () => done = true));
        FramesUntil(() => done);
        // FramesUntil gives up silently after 3 s, so this fails a routine that never finished.
        Assert.True(done);
        return success.Value;
    }

    static IEnumerator Then(IEnumerator routine, Action after)
    {
        yield return routine;
        after();
    }

    [Fact]
    public void DeviceRoutinesInOrder_StoreTheCollectedPoint()
    {
        // The preset point (0.9, 0.9) lets the Clear step show that it removes stored points.
        Harness.Start(h => h.trackers[0].calibration.Add(new[] { 0.9f, 0.9f }));
        StreamEngineDeviceSingleton device = Harness.Device;

        Assert.True(RunRoutine(device.StartCalibrationRoutine));
        Assert.True(RunRoutine(device.ClearCalibrationRoutine));
        Assert.Empty(Harness.Tracker.calibration);
        Assert.True(RunRoutine(s => device.CollectCalibrationDataRoutine(new Vector2(0.3f, 0.2f), s)));
        Assert.True(RunRoutine(device.ComputeAndApplyCalibrationRoutine));
        Assert.True(RunRoutine(device.StopCalibrationRoutine));

        // Collect takes y up from the bottom; the tracker stores it down from the top.
        float[] point = Assert.Single(Harness.Tracker.calibration);
        Assert.Equal(new[] { 0.3f, 0.8f }, point);
        Assert.False(device.IsCalibrationStarted);
    }

    [Theory]
    [InlineData("collect", false)]
    [InlineData("clear", false)]
    [InlineData("compute", false)]
    [InlineData("stop", true)]
    public void DeviceRoutinesBeforeStart(string routine, bool expected)
    {
        Harness.Start();
        StreamEngineDeviceSingleton device = Harness.Device;
        Func<ReferenceBool, IEnumerator> call = routine == "collect" ? s => device.CollectCalibrationDataRoutine(new Vector2(0.5f, 0.5f), s)
            : routine == "clear" ? device.ClearCalibrationRoutine
            : routine == "compute" ? device.ComputeAndApplyCalibrationRoutine
            : device.StopCalibrationRoutine;

        // Before a start, only Stop reports success; Collect, Clear and Compute report failure and
        // store nothing.
        Assert.Equal(expected, RunRoutine(call));
        Assert.Empty(Harness.Tracker.calibration);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GetDeviceInfoReadsTheFirstTracker(bool noTracker)
    {
        Harness.Start(h =>
        {
            if (noTracker)
            {
                h.trackers.Clear();
            }
        });
        // With no tracker the result is null; otherwise it holds ten strings in alphabetical order
        // of the field names, firmware_version first and serial_number last.
        string[] info = CalibrationFlow.GetDeviceInfo();

        if (noTracker)
        {
            Assert.Null(info);
            return;
        }
        Stubs.DeviceInfoSpec spec = Harness.Tracker.deviceInfo;
        Assert.Equal(new[] { spec.firmware_version, spec.generation, spec.hw_calibration_date, spec.hw_calibration_version, spec.integration_id,
            spec.integration_type, spec.lot_id, spec.model, spec.runtime_build_version, spec.serial_number }, info);
    }
}
