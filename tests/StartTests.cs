/*
 * Checks start-up: connecting to a tracker and loading Main, the tracker-absent and licence
 * canvases, and which tracker URL is chosen. It also checks that a device read before its own
 * Awake is kept, and that a disabled device disconnects and writes the display area when enabled
 * again. ReadsTheDeviceInAwake is placed in a scene ahead of the device to probe the singleton's
 * lookup order.
 */
using System.IO;
using System.Linq;
using System.Text;
using Stubs;
using Tobii;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A script that reads the device in its Awake, before the device's own Awake.</summary>
public class ReadsTheDeviceInAwake : MonoBehaviour
{
    /// <summary>
    /// Its object is created first in the Probe scene, so this Awake runs before the device's own.
    /// </summary>
    void Awake()
    {
        Assert.NotNull(Singleton<StreamEngineDeviceSingleton>.Instance);
    }
}

/// <summary>Job 1 (start) and job 2 (licence).</summary>
public class StartTests
{
    [Fact]
    public void StartConnectsToTheTrackerAndOpensMain()
    {
        Harness.Start();

        Assert.True(Harness.Device.IsConnected);
        Assert.Equal("tobii-ttp://T6SIM-100203040506", Harness.Device.Url);
        // After 60 frames the first scene has loaded Main, and both are loaded.
        Assert.Equal(new[] { "DisplaySetupTool", "Main" }, EngineLoop.LoadedScenes);
        Assert.False(Scenes.Manager.trackerAbsentCanvas.gameObject.activeSelf);
        Assert.False(Scenes.Manager.invalidlicenseCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void WithNoTrackerTheTrackerAbsentCanvasShows()
    {
        Harness.Start(h => h.trackers.Clear());

        Assert.False(Harness.Device.IsConnected);
        Assert.True(Scenes.Manager.trackerAbsentCanvas.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("A,B-VR", "A")]
    [InlineData("A,B", "B")]
    [InlineData("A-VR,B", "B")]
    [InlineData("A-VR", "A-VR")]
    public void TheLastTrackerIsChosenUnlessItIsAVrOneAndThereIsAnother(string urls, string chosen)
    {
        // "A,B-VR" yields A because the last entry is VR and another exists. "A-VR" alone is kept
        // because it is the only one.
        Harness.Start(h => h.trackers = urls.Split(',').Select(url => new TrackerSpec { url = url }).ToList());

        Assert.Equal(chosen, Harness.Device.Url);
    }

    [Fact]
    public void ALicenceFileIsRefusedAndShownAndRetryReconnectsAndReloads()
    {
        string data = Harness.NewFolder();
        Directory.CreateDirectory(Path.Combine(data, "Resources"));
        // A UTF-16 file that holds no key makes the licence be refused.
        File.WriteAllBytes(Path.Combine(data, "Resources", StreamEngineDeviceSingleton.LicenseFile + ".txt"), Encoding.Unicode.GetBytes("not a key"));
        Harness.Start(dataPath: data);
        AppManager first = Scenes.Manager;

        Assert.True(first.invalidlicenseCanvas.gameObject.activeSelf);
        Assert.Contains("License result failed", Harness.Object("licenseErrorText").GetComponent<Text>().text);
        // A refused licence shows its own canvas, not the tracker-absent one.
        Assert.False(first.trackerAbsentCanvas.gameObject.activeSelf);

        // Five frames must be enough for Retry to reconnect and replace the AppManager.
        Harness.Run("click Retry", "frames 5");

        Assert.NotSame(first, Scenes.Manager);
        Assert.True(Harness.Device.IsConnected);
        Assert.Equal(new[] { "DisplaySetupTool", "Main" }, EngineLoop.LoadedScenes);
        // The licence file is still present, so the reloaded scene shows the licence canvas again.
        Assert.True(Scenes.Manager.invalidlicenseCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void ADeviceReadBeforeItsOwnAwakeIsKept()
    {
        // Harness.Start is skipped here so that a custom scene can be loaded instead of the first
        // scene.
        EngineLoop.Reset();
        Hardware.Current = Hardware.Load(Path.Combine(Harness.Repo, "stubs", "hardware.json"));
        EngineLoop.RegisterScene("Probe", () =>
        {
            new GameObject("reader").AddComponent<ReadsTheDeviceInAwake>();
            new GameObject("device").AddComponent<StreamEngineDeviceSingleton>();
        });
        SceneManager.LoadScene("Probe");
        EngineLoop.Frames(2);

        Assert.NotNull(Harness.Object("device"));
        // Instance must be this component, so the early read left the scene's device in place.
        Assert.Same(Harness.Object("device").GetComponent<StreamEngineDeviceSingleton>(), Harness.Device);
        Assert.True(Harness.Device.IsConnected);
    }

    [Fact]
    public void DisablingTheDeviceDisconnects_EnabledAgainItWritesTheAreaAndReportsIt()
    {
        Harness.Start();
        StreamEngineDeviceSingleton device = Harness.Device;
        device.enabled = false;
        EngineLoop.Frames(2);

        Assert.False(device.IsConnected);

        device.enabled = true;
        // The write sets the flag when it ends, and FramesUntil runs frames until then.
        var written = new ReferenceBool(false);
        device.ApplyDisplaySettings(written, new Vector3(0.2f, 0.3f, 0), new Vector3(-0.2f, 0.3f, 0), new Vector3(0.2f, 0.05f, -0.05f));
        CalibrationTests.FramesUntil(() => written.Value);

        Assert.True(written.Value);
        // Worked: x of 0.2 m becomes −200 mm, scaled by 1000 with the sign flipped.
        Assert.Equal(-200f, Harness.Tracker.displayArea.topLeft[0], 0.01f);
        Assert.DoesNotContain(EngineLoop.LogLines, l => l.StartsWith("Exception"));
    }
}
