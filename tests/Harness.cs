using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Stubs;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's stand-in is one process-wide loop, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the tool as the start does, on a simulated machine that a test sets up, and drives it
/// with the start's commands.
/// </summary>
public static class Harness
{
    public static readonly string Repo = FindRepo();

    /// <summary>The checkout this file was built from.</summary>
    static string FindRepo([CallerFilePath] string file = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(file));
    }

    /// <summary>
    /// A fresh engine and process state on the machine of stubs/hardware.json, changed by edit,
    /// with the first scene loaded and 60 frames run, as the start does.
    /// </summary>
    public static void Start(Action<Hardware> edit = null, string dataPath = null)
    {
        EngineLoop.Reset();
        EngineLoop.DataPath = dataPath ?? NewFolder();
        Hardware hardware = Hardware.Load(Path.Combine(Repo, "stubs", "hardware.json"));
        edit?.Invoke(hardware);
        Hardware.Current = hardware;
        // A new process starts with no licence error recorded.
        typeof(StreamEngineDeviceSingleton).GetField("_errorStr", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        Scenes.Register();
        SceneManager.LoadScene("DisplaySetupTool");
        EngineLoop.Frames(60);
    }

    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs the start's commands and returns what they printed.</summary>
    public static string Run(params string[] lines)
    {
        var output = new StringBuilder();
        foreach (string line in lines)
        {
            output.Append(Commands.Run(line));
        }
        return output.ToString();
    }

    /// <summary>
    /// Runs frames one at a time and lets each display-area write end before the next frame, as it
    /// does within an engine frame. This loop runs frames faster than a write, and a write asked for
    /// while one runs is dropped.
    /// </summary>
    public static void FramesWithWrites(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Run("frames 1");
            WaitForWrite();
        }
    }

    /// <summary>Waits until the display-area write in flight, if any, has ended.</summary>
    public static void WaitForWrite()
    {
        FieldInfo write = typeof(StreamEngineDeviceSingleton).GetField("setDisplaySettingTask", BindingFlags.NonPublic | BindingFlags.Instance);
        (write.GetValue(Device) as Task)?.Wait();
    }

    public static TrackerSpec Tracker => Hardware.Current.trackers[0];

    public static StreamEngineDeviceSingleton Device => Singleton<StreamEngineDeviceSingleton>.Instance;

    public static GameObject Object(string name) => EngineLoop.Find(name);

    public static string Field(string name) => Object(name).GetComponent<InputField>().text;

    public static float Slider(string name) => Object(name).GetComponent<Slider>().value;
}
