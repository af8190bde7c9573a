// Stand-in for the machine the program runs on: the simulated displays, eye trackers and flip
// camera that the engine's and the tracker's stand-ins read. It is loaded from the JSON file whose
// path is in STUB_HARDWARE; with none, one 1920x1080 display at 96 dpi, no tracker, no flip camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Stubs
{
    public class DisplaySpec
    {
        public string name = "";
        public int width;
        public int height;
    }

    public class DeviceInfoSpec
    {
        public string serial_number = "", model = "", generation = "", firmware_version = "",
            integration_id = "", hw_calibration_version = "", hw_calibration_date = "", lot_id = "",
            integration_type = "", runtime_build_version = "";
    }

    /// <summary>Display corners in the tracker's frame, millimetres, each {x, y, z}.</summary>
    public class DisplayAreaSpec
    {
        public float[] topLeft = new float[3], topRight = new float[3], bottomLeft = new float[3];
    }

    public class MountingSpec
    {
        public float angleDeg;
        public float[] internalOffset = new float[3], externalOffset = new float[3];
    }

    /// <summary>Position in millimetres, rotation in radians.</summary>
    public class HeadPoseSpec
    {
        public bool valid = true;
        public float[] position = { 0, 0, 600 }, rotation = new float[3];
    }

    /// <summary>Normalised to the display, 0..1, y downward.</summary>
    public class GazePointSpec
    {
        public bool valid = true;
        public float x = 0.5f, y = 0.5f;
    }

    public class GazeOriginSpec
    {
        public bool valid = true;
        public float[] left = { -30, 0, 600 }, right = { 30, 0, 600 };
    }

    public class UserPositionGuideSpec
    {
        public bool leftValid = true, rightValid = true;
        public float[] left = { 0.45f, 0.5f, 0.5f }, right = { 0.55f, 0.5f, 0.5f };
    }

    public class TrackerSpec
    {
        public string url = "";
        public string name = "";
        public DeviceInfoSpec deviceInfo = new DeviceInfoSpec();
        public DisplayAreaSpec displayArea = new DisplayAreaSpec();
        public MountingSpec mounting = new MountingSpec();
        public string displayId = "";
        public string enabledEye = "BOTH";
        public bool userPresent = true;
        public bool plugged = true;
        public HeadPoseSpec headPose = new HeadPoseSpec();
        public GazePointSpec gazePoint = new GazePointSpec();
        public GazeOriginSpec gazeOrigin = new GazeOriginSpec();
        public UserPositionGuideSpec userPositionGuide = new UserPositionGuideSpec();
        /// <summary>The points (x, y in 0..1) of the last calibration applied; empty until one is.</summary>
        public List<float[]> calibration = new List<float[]>();
    }

    public class FlipCameraSpec
    {
        public bool present;
        /// <summary>1 flipped, 2 not flipped.</summary>
        public int roll = 2;
    }

    public class Hardware
    {
        public float dpi = 96;
        public List<DisplaySpec> displays = new List<DisplaySpec>();
        public List<TrackerSpec> trackers = new List<TrackerSpec>();
        public FlipCameraSpec flipCamera = new FlipCameraSpec();

        static Hardware current;

        /// <summary>The simulated machine; read from STUB_HARDWARE on first use.</summary>
        public static Hardware Current
        {
            get { return current ?? (current = Load(Environment.GetEnvironmentVariable("STUB_HARDWARE"))); }
            set { current = value; }
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>Reads a machine file; a null or empty path gives the plain default machine.</summary>
        public static Hardware Load(string path)
        {
            Hardware hardware = string.IsNullOrEmpty(path)
                ? new Hardware()
                : JsonSerializer.Deserialize<Hardware>(File.ReadAllText(path), Options);
            if (hardware.displays.Count == 0)
            {
                hardware.displays.Add(new DisplaySpec { name = "Display 1", width = 1920, height = 1080 });
            }
            return hardware;
        }
    }
}
