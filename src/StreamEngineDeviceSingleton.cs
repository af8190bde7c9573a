/*
 * Connects a Unity component to one Tobii Stream Engine eye tracker and exposes its streams,
 * geometry, display ID and calibration. OnEnable picks a device URL by discovery if none is set,
 * creates an API context and a device context, subscribes the stream callbacks, and starts the
 * ProcessCallbacks coroutine. That coroutine pumps the device every frame, and doing so runs the
 * callbacks, which overwrite the latest presence, gaze point, gaze origin, head pose and
 * position-guide values held in fields. Geometry and display-ID methods query or write the device
 * directly. The calibration routines run each native call on a worker task and poll it frame by
 * frame, reporting the outcome through a shared ReferenceBool. OnDisable stops the coroutines and
 * releases both contexts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii;
using System.IO;
using System.Text;
using Tobii.StreamEngine;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Serialization;
using System.Linq;
using Interop = Tobii.StreamEngine.Interop;
using StreamEngine = Tobii.StreamEngine;
using Object = System.Object;

public class StreamEngineDeviceSingleton : Singleton<StreamEngineDeviceSingleton>
{
    public const string LicenseFile = "se_license_key_tobii_generic_permanent_displaytool";
    /// <summary>
    /// Seconds between time-sync updates; ProcessCallbacks compares it with a running sum of
    /// unscaled frame times.
    /// </summary>
    public const int TimeSyncInterval = 30;

    /// <summary>
    /// When null or empty, OnEnable discovers local trackers and writes the chosen URL back here,
    /// so a later enable reuses that URL instead of discovering again.
    /// </summary>
    public string ConnectToStreamEngineDeviceUrl;

    public float hWSensorAngleDeg = 20.0f;

    /// <summary>
    /// Holds the API context, device context and URL of the live connection; null means not
    /// connected, and IsConnected tests exactly that.
    /// </summary>
    private StreamEngineContext _streamEngineContext;

    /// <summary>
    /// Each callback delegate is kept in a field while subscribed so the managed delegate stays
    /// reachable as long as native code can call it.
    /// </summary>
    private Tobii.StreamEngine.tobii_gaze_point_callback_t _gazePointCallback;
    private static string _errorStr = "";

    /// <summary>
    /// Latest samples, overwritten by the stream callbacks; the callbacks fire inside
    /// tobii_device_process_callbacks, which ProcessCallbacks calls from the coroutine.
    /// </summary>
    private Vector2      _point;
    private Tobii_GazePoint _tobiiGazePoint;

    /// <summary>
    /// Set when ReconnectToDevice starts and cleared only after a reconnect call succeeds; it keeps
    /// that retry loop running.
    /// </summary>
    private bool _isReconnecting;

    private Tobii.StreamEngine.tobii_user_presence_callback_t _userPresenceCallback;

    private Tobii.StreamEngine.tobii_head_pose_callback_t _headPoseCallback;
    private Tobii.StreamEngine.tobii_gaze_origin_callback_t _gazeOriginCallback;
    private Tobii_HeadPose _tobiiHeadPose;
    private Tobii_GazeOrigin _tobiiGazeOrigin;

    private Tobii.StreamEngine.tobii_user_position_guide_callback_t _userPositionGuideCallback;
    private Tobii_UserPositionGuide _tobiiUserPositionGuide;
    public bool IsConnected => _streamEngineContext != null;
    /// <summary>
    /// Reads through the context, so it throws when not connected; methods that use it after an
    /// IsConnected check avoid that.
    /// </summary>
    public IntPtr Device => _streamEngineContext.DeviceContext;
    public string Url => _streamEngineContext.Url;
    public Vector2 Point => _tobiiGazePoint.Point;
    public Tobii_GazePoint GazePoint => _tobiiGazePoint;
    public Tobii_HeadPose HeadPose => _tobiiHeadPose;
    public Tobii_GazeOrigin GazeOrigin => _tobiiGazeOrigin;
    public Tobii_UserPositionGuide UserPositionGuide => _tobiiUserPositionGuide;

    public tobii_user_presence_status_t UserStatus { get; private set; }

    public bool IsCalibrationStarted { get; private set; }

    private IntPtr _apiContext;
    
     /// <summary>
     /// Newline-joined URLs from discovery; for URLs a and b it holds "a\nb".
     /// </summary>
     private string _availableTrackers = null;

    public void OnEnable()
    {
        _streamEngineContext = null;

        // Discovery runs only when no URL was assigned; a preset URL goes straight to
        // TryConnectToTracker.
        if (ConnectToStreamEngineDeviceUrl == "" || ConnectToStreamEngineDeviceUrl == null)
        {
            
            TryCreateApiContext(out _apiContext);

            // TryGetAvailableTrackers returns false for an empty list, so the indexing and
            // Aggregate below always see at least one URL.
            if(!TryGetAvailableTrackers(_apiContext, out List<string> connectedDevices))
            {
                DestroyApiContext(_apiContext);
                return;
            }
            // The discovery context is only needed for the list; each connection makes its own.
            DestroyApiContext(_apiContext);

            _availableTrackers = connectedDevices.Aggregate((current, next) => current + "\n" + next);

            // Prefers the last URL unless it contains "VR" and another exists. Example: [screen,
            // headset-VR] gives screen; [headset-VR] alone gives headset-VR.
            if(connectedDevices[connectedDevices.Count - 1].Contains("VR") && connectedDevices.Count > 1)
            {
                ConnectToStreamEngineDeviceUrl = connectedDevices[connectedDevices.Count - 2];
            }
            else
            {
                ConnectToStreamEngineDeviceUrl = connectedDevices[connectedDevices.Count - 1];
            }
        }

        // A fresh Stopwatch only times the connection for the log message.
        if(!TryConnectToTracker(ref _streamEngineContext, ConnectToStreamEngineDeviceUrl, new Stopwatch()))
        {
            UnityEngine.Debug.LogError($"Failed to connect to tracker {_streamEngineContext}... Don't know how to recover");
            Cleanup();
            return;
        }
        // Subscribing must come after the device context exists, and before the coroutine starts
        // pumping callbacks.
        Subscribe();

        StartCoroutine(ProcessCallbacks());

    }

    /// <summary>
    /// Registers every stream on the current device. Presence and gaze point results are only
    /// logged; the head pose, gaze origin and position guide results are stored in the public
    /// IsSubscribed flags so callers can check which optional streams are available.
    /// </summary>
    public void Subscribe()
    {
        _userPresenceCallback = OnPresence;
        SubscribeToPresence(_streamEngineContext.DeviceContext, _userPresenceCallback);

        // The gaze point stream is skipped for models whose name contains lowercase "aware" as
        // an exact, case-sensitive match. Other models get gaze points.
        if (!IsAwareDevice())
        {
            _gazePointCallback = OnGazePoint;
            SubscribeToGazePoint(_streamEngineContext.DeviceContext, _gazePointCallback);
        }

        _headPoseCallback = OnHeadPose;
        IsSubscribedToHeadPose = SubscribeToHeadPose(_streamEngineContext.DeviceContext, _headPoseCallback);

        _gazeOriginCallback = OnGazeOrigin;
        IsSubscribedToGazeOrigin = SubscribeToGazeOrigin(_streamEngineContext.DeviceContext, _gazeOriginCallback);

        _userPositionGuideCallback = OnUserPositionGuide;
        IsSubscribedToUserPositionGuide = SubscribeToUserPositionGuide(_streamEngineContext.DeviceContext, _userPositionGuideCallback);
    }

    /// <summary>
    /// Queries the device info each call and returns whether the model string contains the
    /// lowercase text "aware".
    /// </summary>
    public bool IsAwareDevice()
    {
        tobii_device_info_t deviceInfo;
        Interop.tobii_get_device_info(Device, out deviceInfo);

        if (deviceInfo.model.Contains("aware"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores a head pose that counts as valid only if position and all three rotation axes are
    /// valid; position and rotation are copied component by component into Vector3s.
    /// </summary>
    private void OnHeadPose(ref tobii_head_pose_t head_pose, IntPtr user_data)
    {
        _tobiiHeadPose = new Tobii_HeadPose()
        {
            TimestampUs = head_pose.timestamp_us,
            IsValid = head_pose.position_validity  == tobii_validity_t.TOBII_VALIDITY_VALID
                      && head_pose.rotation_x_validity == tobii_validity_t.TOBII_VALIDITY_VALID
                      && head_pose.rotation_y_validity == tobii_validity_t.TOBII_VALIDITY_VALID
                      && head_pose.rotation_z_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
            Position = new Vector3(head_pose.position_xyz.x, head_pose.position_xyz.y, head_pose.position_xyz.z),
            Rotation = new Vector3(head_pose.rotation_xyz.x, head_pose.rotation_xyz.y, head_pose.rotation_xyz.z)
        };
    }

    /// <summary>
    /// Detaches all five streams and drops the delegate references; the device context stays alive.
    /// </summary>
    public void Unsubscribe()
    {
        UnsubscribeToPresence(_streamEngineContext.DeviceContext);
        _userPresenceCallback = null;

        UnsubscribeToGazePoint(_streamEngineContext.DeviceContext);
        _gazePointCallback = null;


        UnsubscribeToHeadPose(_streamEngineContext.DeviceContext);
        _headPoseCallback = null;

        UnsubscribeToGazeOrigin(_streamEngineContext.DeviceContext);
        _gazeOriginCallback = null;

        UnsubscribeToUserPositionGuide(_streamEngineContext.DeviceContext);
        _userPositionGuideCallback = null;
    }

    /// <summary>
    /// Logs and returns false if the head pose stream could not be detached.
    /// </summary>
    private bool UnsubscribeToHeadPose(IntPtr deviceContext)
    {
        var error = StreamEngine.Interop.tobii_head_pose_unsubscribe(deviceContext);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to unfilteredHead pose stream. " + error);
            return false;
        }

        return true;
    }


    /// <summary>
    /// The coroutine is stopped before Cleanup so it never pumps a destroyed device context.
    /// </summary>
    public void OnDisable()
    {
        // OnEnable starts the callback coroutine again.
        StopAllCoroutines();
        Cleanup();
    }

    /// <summary>
    /// Pumps the device once per frame. A connection failure hands control to ReconnectToDevice and
    /// this loop waits until it finishes. Time sync runs once the accumulated unscaled time exceeds
    /// 30 s; at 60 fps that is after about 1800 frames.
    /// </summary>
    private IEnumerator ProcessCallbacks()
    {
        // The sum starts from the current frame's delta rather than zero.
        var elapsedTime = Time.unscaledDeltaTime;
        while (true)
        {

            var error = StreamEngine.Interop.tobii_device_process_callbacks(_streamEngineContext.DeviceContext);

            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                UnityEngine.Debug.LogWarning($"{_streamEngineContext.Url} Device callback returned {error}");
                if (error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    // Yielding the IEnumerator makes this loop resume only after the reconnect
                    // routine has returned.
                    yield return ReconnectToDevice(_streamEngineContext.DeviceContext);
                }
            }

            elapsedTime += Time.unscaledDeltaTime;

            if (elapsedTime > TimeSyncInterval)
            {
                // Resetting before the sync call means a failed sync waits another full interval
                // before retrying.
                elapsedTime = 0;
                error = StreamEngine.Interop.tobii_update_timesync(_streamEngineContext.DeviceContext);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    UnityEngine.Debug.LogWarning($"{_streamEngineContext.Url} Failed to update time sync {error}");
                }
                else
                {
                    UnityEngine.Debug.Log($"{_streamEngineContext.Url} Time synced");
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Waits 0.25 s in real time, then retries tobii_device_reconnect every 0.25 s of scaled time
    /// until one call returns no error; there is no retry limit.
    /// </summary>
    private IEnumerator ReconnectToDevice(IntPtr device)
    {
        _isReconnecting = true;

        yield return new WaitForSecondsRealtime(0.25f);

        UnityEngine.Debug.Log("Reconnecting...");

        while (_isReconnecting)
        {
            var success = StreamEngine.Interop.tobii_device_reconnect(device);
            if (success == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                _isReconnecting = false;
            }
            yield return new WaitForSeconds(0.25f);
        }

        UnityEngine.Debug.Log("Reconnected");
    }

    /// <summary>
    /// Releases the device context before the API context it was created from, skipping null
    /// handles, then clears the context so IsConnected turns false. It is safe to call again when
    /// already cleaned up.
    /// </summary>
    private void Cleanup()
    {
        if (_streamEngineContext == null)
        {
            return;
        }

        if (_streamEngineContext.DeviceContext != IntPtr.Zero)
        {
            DestroyDeviceContext(_streamEngineContext.DeviceContext);
        }

        if (_streamEngineContext.ApiContext != IntPtr.Zero)
        {
            DestroyApiContext(_streamEngineContext.ApiContext);
        }

        _streamEngineContext = null;
    }

    /// <summary>
    /// Stores the latest presence status; the timestamp is not kept.
    /// </summary>
    private void OnPresence(tobii_user_presence_status_t status, long timestamp_us, IntPtr user_data)
    {
        UserStatus = status;
    }

    /// <summary>
    /// Stores the gaze point; validity is a single flag and the position is copied as reported by
    /// the tracker.
    /// </summary>
    private void OnGazePoint(ref tobii_gaze_point_t gaze_point, IntPtr user_data)
    {
        _tobiiGazePoint = new Tobii_GazePoint()
        {
            Timestamp = gaze_point.timestamp_us,
            IsValid = gaze_point.validity == tobii_validity_t.TOBII_VALIDITY_VALID,
            Point = new Vector2(gaze_point.position.x, gaze_point.position.y)
        };
    }

    /// <summary>
    /// Gaze origin is the midpoint of both eye origins and is valid only when both eyes are valid.
    /// Example: left (-30,0,600) and right (30,0,600) give (0,0,600).
    /// </summary>
    private void OnGazeOrigin(ref tobii_gaze_origin_t gaze_origin, IntPtr user_data)
    {
        _tobiiGazeOrigin = new Tobii_GazeOrigin()
        {
            TimestampUs = gaze_origin.timestamp_us,
            IsValid = gaze_origin.left_validity  == tobii_validity_t.TOBII_VALIDITY_VALID
                        && gaze_origin.right_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
            Position = (new Vector3(gaze_origin.left.x, gaze_origin.left.y, gaze_origin.left.z) + new Vector3(gaze_origin.right.x, gaze_origin.right.y, gaze_origin.right.z)) / 2f
        };
    }

    /// <summary>
    /// Set by Subscribe from the subscription results; false until Subscribe runs or if subscribing
    /// failed.
    /// </summary>
    public bool IsSubscribedToUserPositionGuide = false; 
    public bool IsSubscribedToGazeOrigin = false;
    public bool IsSubscribedToHeadPose = false;

    /// <summary>
    /// Copies both eyes' normalized positions and each eye's own validity flag, so one eye may be
    /// valid while the other is not.
    /// </summary>
    private void OnUserPositionGuide(ref tobii_user_position_guide_t user_position_guide, IntPtr user_data)
    {
        _tobiiUserPositionGuide = new Tobii_UserPositionGuide()
        {
            TimestampUs = user_position_guide.timestamp_us,
            IsLeftValid = user_position_guide.left_position_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
            IsRightValid = user_position_guide.right_position_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
            LeftPosition = new Vector3(user_position_guide.left_position_normalized_xyz.x, user_position_guide.left_position_normalized_xyz.y, user_position_guide.left_position_normalized_xyz.z),
            RightPosition = new Vector3(user_position_guide.right_position_normalized_xyz.x, user_position_guide.right_position_normalized_xyz.y, user_position_guide.right_position_normalized_xyz.z)
        };
    }

    /// <summary>
    /// Creates an API context, then a device context with the license if one is found. If device
    /// creation fails the new API context is destroyed so nothing leaks, and the ref context is
    /// left untouched; it is only assigned on full success.
    /// </summary>
    private static bool TryConnectToTracker(ref StreamEngineContext streamEngineContext, string url, Stopwatch stopwatch)
    {
        StartStopwatch(stopwatch);

        if (!TryCreateApiContext(out var apiContext))
        {
            return false;
        }

        var license = GetLicense();

        if (!CreateDevice(url, apiContext, license, out var deviceContext))
        {
            DestroyApiContext(apiContext);
            return false;
        }

        streamEngineContext = new StreamEngineContext(apiContext, deviceContext, url);
        var elapsedMs = StopStopwatch(stopwatch);
        
        UnityEngine.Debug.Log($"Connected to SE tracker: {url} and it took {elapsedMs}ms");
        return true;
    }

    /// <summary>
    /// Loads the license from a Resources TextAsset and decodes its bytes as UTF-16 little-endian
    /// text; returns null when the asset is absent, which makes CreateDevice connect without a
    /// license.
    /// </summary>
    private static string GetLicense()
    {
        var licenseAsset = Resources.Load<TextAsset>(LicenseFile);
        if (licenseAsset == null)
        {
            return null;
        }

        var licenseBytes = licenseAsset.bytes;

        return Encoding.Unicode.GetString(licenseBytes);
    }

    /// <summary>
    /// Each subscribe helper returns false and logs the error code if the native call does not
    /// report success.
    /// </summary>
    private static bool SubscribeToPresence(IntPtr device, Tobii.StreamEngine.tobii_user_presence_callback_t callback)
    {
        var error = StreamEngine.Interop.tobii_user_presence_subscribe(device, callback);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to subscribe to presence stream. " + error);
            return false;
        }

        return true;
    }

    private static bool SubscribeToGazePoint(IntPtr device, Tobii.StreamEngine.tobii_gaze_point_callback_t callback)
    {
        var error = StreamEngine.Interop.tobii_gaze_point_subscribe(device, callback);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to subscribe to gaze point stream." + error);
            return false;
        }

        return true;
    }

    private static bool SubscribeToGazeOrigin(IntPtr device, Tobii.StreamEngine.tobii_gaze_origin_callback_t callback)
    {
        var error = StreamEngine.Interop.tobii_gaze_origin_subscribe(device, callback);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to subscribe to gaze origin stream." + error);
            return false;
        }

        return true;
    }

    private static bool SubscribeToHeadPose(IntPtr device, Tobii.StreamEngine.tobii_head_pose_callback_t callback)
    {
        var error = StreamEngine.Interop.tobii_head_pose_subscribe(device, callback);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to subscribe to unfilteredHead pose stream." + error);
            return false;
        }
        return true;
    }

    private static bool SubscribeToUserPositionGuide(IntPtr device, Tobii.StreamEngine.tobii_user_position_guide_callback_t callback)
    {
        var error = Interop.tobii_user_position_guide_subscribe(device, callback);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to subscribe to user position guide stream." + error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each unsubscribe helper logs and returns false when the native call reports an error.
    /// </summary>
    private static bool UnsubscribeToPresence(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_user_presence_unsubscribe(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to presence stream. " + error);
            return false;
        }

        return true;
    }

    private static bool UnsubscribeToGazePoint(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_gaze_point_unsubscribe(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to gaze point stream. " + error);
            return false;
        }

        return true;
    }

    private static bool UnsubscribeToGazeOrigin(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_gaze_origin_unsubscribe(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to gaze origin stream. " + error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Detaches the gaze data stream; logs and returns false on error.
    /// </summary>
    private static bool UnsubsribeToGazeData(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_gaze_data_unsubscribe(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to gaze data stream. " + error);
            return false;
        }

        return true;
    }
    

    private static bool UnsubscribeToUserPositionGuide(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_user_position_guide_unsubscribe(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to unsubscribe to user position guide stream." + error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Without a license the plain create call is used. With one, tobii_device_create_ex also fills
    /// the list of per-license validation results. A non-OK result does not fail the call: the
    /// device is still returned and the result text is stored for CheckLicense.
    /// </summary>
    private static bool CreateDevice(string url, IntPtr apiContext, string license, out IntPtr deviceContext)
    {
        if (license == null)
        {
            var errorWithoutLicense = StreamEngine.Interop.tobii_device_create(apiContext, url, StreamEngine.Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_ANALYTICAL, out deviceContext);
            if (errorWithoutLicense != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                UnityEngine.Debug.LogError($"Failed to create device context {errorWithoutLicense} url {url}");
                return false;
            }

            return true;
        }

        var result = new List<tobii_license_validation_result_t>();
        
        var error = StreamEngine.Interop.tobii_device_create_ex(apiContext, url, StreamEngine.Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_ANALYTICAL, new[] { license }, result, out deviceContext);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError($"Failed to create device context using license with error {error} url {url}");
            return false;
        }

        // If several results fail, the last one's text is the one kept.
        foreach (var res in result)
        {
            if (res != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK)
            {
                _errorStr = $"License result failed with error {res}";
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Returns the text of the last failed license validation, or an empty string if none has
    /// failed since start-up.
    /// </summary>
    public static string CheckLicense()
    {
        return _errorStr;
    }

    /// <summary>
    /// On failure the out handle is forced to IntPtr.Zero so callers and Cleanup can test it.
    /// </summary>
    public static bool TryCreateApiContext(out IntPtr apiContext)
    {
        var error = StreamEngine.Interop.tobii_api_create(out apiContext, null);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to create api context. " + error);
            apiContext = IntPtr.Zero;
            return false;
        }

        return true;
    }

    public static bool DestroyApiContext(IntPtr apiContext)
    {
        var error = StreamEngine.Interop.tobii_api_destroy(apiContext);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to destroy api context. " + error);
            return false;
        }

        return true;
    }

    public static bool DestroyDeviceContext(IntPtr device)
    {
        var error = StreamEngine.Interop.tobii_device_destroy(device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to destroy device context. " + error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false both when enumeration fails and when it succeeds with no devices, so a true
    /// result guarantees a non-empty list.
    /// </summary>
    public static bool TryGetAvailableTrackers(IntPtr apiContext, out List<string> connectedDevices)
    {
        var error = StreamEngine.Interop.tobii_enumerate_local_device_urls(apiContext, out connectedDevices);

        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to enumerate connected devices. " + error);
            return false;
        }

        if (connectedDevices.Count == 0)
        {
            UnityEngine.Debug.LogWarning("No connected eye trackers found.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Width is the 3D length of the top edge from top-left to top-right, height the length of the
    /// left edge from top-left to bottom-left, both in mm, divided by 1000. Example: corners
    /// (-260,160,0) and (260,160,0) give a width of 520 mm, so 0.52 m. Returns (0,0) when not
    /// connected or the query fails.
    /// </summary>
    public UnityEngine.Vector2 GetDisplayAreaInMeters()
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return new Vector2(); }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        StreamEngine.tobii_display_area_t displayArea;
        error = StreamEngine.Interop.tobii_get_display_area(Device, out displayArea);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_display_area(streamEngineDevice.Device, out displayArea) "); return new Vector2();
        }
        else
        {
            var area1_horizontal_sq = System.Math.Pow((displayArea.top_right_mm_xyz.x - displayArea.top_left_mm_xyz.x), 2);
            var area2_horizontal_sq = System.Math.Pow((displayArea.top_right_mm_xyz.y - displayArea.top_left_mm_xyz.y), 2);
            var area3_horizontal_sq = System.Math.Pow((displayArea.top_right_mm_xyz.z - displayArea.top_left_mm_xyz.z), 2);
            var area1_vertical_sq = System.Math.Pow((displayArea.top_left_mm_xyz.x - displayArea.bottom_left_mm_xyz.x), 2);
            var area2_vertical_sq = System.Math.Pow((displayArea.top_left_mm_xyz.y - displayArea.bottom_left_mm_xyz.y), 2);
            var area3_vertical_sq = System.Math.Pow((displayArea.top_left_mm_xyz.z - displayArea.bottom_left_mm_xyz.z), 2);

            Vector2 dims = new Vector2()
            {
                x = (float)System.Math.Sqrt(area1_horizontal_sq + area2_horizontal_sq + area3_horizontal_sq),
                y = (float)System.Math.Sqrt(area1_vertical_sq + area2_vertical_sq + area3_vertical_sq)
            } / 1000f;

            return dims;
        }
    }

    public float GetTrackerAngleFromTracker()
    {
        // -1 signals not connected or a failed query.
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return -1.0f; }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        StreamEngine.tobii_display_area_t displayArea;
        error = StreamEngine.Interop.tobii_get_display_area(Device, out displayArea);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_display_area(this.Device, out displayArea) "); return -1.0f;
        }
        StreamEngine.tobii_geometry_mounting_t geometry_mounting;
        error = StreamEngine.Interop.tobii_get_geometry_mounting(Device, out geometry_mounting);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_geometry_mounting(this.Device, out geometry_mounting) "); return -1.0f;
        }
        else
        {
            float vertical_distance = displayArea.top_left_mm_xyz.y - displayArea.bottom_left_mm_xyz.y;
            // Screen tilt is taken from the depth change over the height change of the left edge,
            // in degrees. The mount angle is then subtracted. Example: dz -50
            // and dy 290 give about -9.8°, and minus a 20° mount that is about -29.8°. A zero
            // height yields ±90° or NaN.
            return Mathf.Atan((displayArea.top_left_mm_xyz.z - displayArea.bottom_left_mm_xyz.z) / vertical_distance) * Mathf.Rad2Deg - geometry_mounting.angle_deg;
        }
    }

    /// <summary>
    /// Places three objects at the display corners in meters. x is negated and mm are divided by
    /// 1000; SetTrackerDisplaySettings applies the inverse mapping, so positions read here and
    /// passed back unchanged give the same corners.
    /// </summary>
    public void PlaceTrackerFeaturePoints(GameObject topleft, GameObject topright, GameObject bottomleft)
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return; }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        StreamEngine.tobii_display_area_t displayArea;
        error = StreamEngine.Interop.tobii_get_display_area(Device, out displayArea);
        topleft.transform.localPosition = new Vector3(-displayArea.top_left_mm_xyz.x, displayArea.top_left_mm_xyz.y, displayArea.top_left_mm_xyz.z) / 1000f;
        topright.transform.localPosition = new Vector3(-displayArea.top_right_mm_xyz.x, displayArea.top_right_mm_xyz.y, displayArea.top_right_mm_xyz.z) / 1000f;
        bottomleft.transform.localPosition = new Vector3(-displayArea.bottom_left_mm_xyz.x, displayArea.bottom_left_mm_xyz.y, displayArea.bottom_left_mm_xyz.z) / 1000f;
    }

    /// <summary>
    /// Starts a new background task only when none exists or the last one has completed; a call
    /// made while a task is running is dropped and its success flag is not written. success.Value
    /// is set from the worker thread.
    /// </summary>
    public void ApplyDisplaySettings(
        Tobii.ReferenceBool success, 
        Vector3 topleftInMeters, 
        Vector3 toprightInMeters, 
        Vector3 bottomleftInMeters)
    {
        if (setDisplaySettingTask == null ||
            setDisplaySettingTask.IsCompleted)
        {
            Debug.Log($"Starting ApplyDisplaySettings thread");
            setDisplaySettingTask = Task.Run(() =>  {return success.Value = SetTrackerDisplaySettings(topleftInMeters, toprightInMeters, bottomleftInMeters).Result;});
        }
    }

    private Task<bool> setDisplaySettingTask;
    private Task<bool> SetTrackerDisplaySettings(Vector3 topleftInMeters, Vector3 toprightInMeters, Vector3 bottomleftInMeters)
    {
        // With no device this reports success without writing anything.
        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(true);
        }
        var status = StreamEngine.Interop.tobii_get_geometry_mounting(Device, out var geometryMounting);
        if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error tobii_get_geometry_mounting: {status}");
            return Task.FromResult(false);
        }

        tobii_display_area_t displayArea;
        // A basic display area is computed first from the current size and the mounting; then its
        // three corners are overwritten below with the given points.
        status = StreamEngine.Interop.tobii_calculate_display_area_basic(_streamEngineContext.ApiContext, GetDisplayAreaInMeters().x / 1000f, GetDisplayAreaInMeters().y / 1000f, 0f, ref geometryMounting, out displayArea);
        if(status != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error tobii_calculate_display_area_basic: {status}");
            return Task.FromResult(false);
        }

        // Converts each corner from meters to mm and negates x, mirroring the mapping used in
        // PlaceTrackerFeaturePoints.
        TobiiVector3 tv3;
        tv3.x = -topleftInMeters.x * 1000f;
        tv3.y = topleftInMeters.y * 1000f;
        tv3.z = topleftInMeters.z * 1000f;
        displayArea.top_left_mm_xyz = tv3;
        tv3.x = -toprightInMeters.x * 1000f;
        tv3.y = toprightInMeters.y * 1000f;
        tv3.z = toprightInMeters.z * 1000f;
        displayArea.top_right_mm_xyz = tv3;
        tv3.x = -bottomleftInMeters.x * 1000f;
        tv3.y = bottomleftInMeters.y * 1000f;
        tv3.z = bottomleftInMeters.z * 1000f;
        displayArea.bottom_left_mm_xyz = tv3;
        

        status = StreamEngine.Interop.tobii_set_display_area(Device, ref displayArea);
        if(status != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error tobii_set_display_area: {status}");
            return Task.FromResult(false);
        }
        else
        {
            Debug.Log($"Display area successfully configured asynchronously!");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Writes the display area as given, with no unit or axis conversion; returns true only on
    /// success.
    /// </summary>
    public bool SetTobiiDisplayArea(tobii_display_area_t tda)
    {
        var error = StreamEngine.Interop.tobii_set_display_area(Device, ref tda);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("MyError: " + error.ToString() + " :Interop.tobii_set_display_area(streamEngineDevice.Device, out displayArea) ");
        }
        return error == StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
    }

    /// <summary>
    /// Saves the current display area as JSON to displayArea.json under StreamingAssets;
    /// ReadTobiiDisplayAreaFromJson reads the same file back.
    /// </summary>
    public void WriteTobiiDisplayAreaToJson()
    {
        StreamEngine.tobii_display_area_t displayArea;
        StreamEngine.Interop.tobii_get_display_area(Device, out displayArea);
        string json = JsonUtility.ToJson(displayArea);
        File.WriteAllText(Application.streamingAssetsPath + "/displayArea.json", json);
    }

    public tobii_display_area_t ReadTobiiDisplayAreaFromJson()
    {
        return JsonUtility.FromJson<tobii_display_area_t>(File.ReadAllText(Application.streamingAssetsPath + "/displayArea.json"));
    }

    /// <summary>
    /// Creates a new GameObject on every call, and the caller owns it. Position is the sensor's
    /// internal offset in meters with y and z negated; rotation is the negated mount angle about x.
    /// When not connected or the query fails, the object keeps its default transform.
    /// </summary>
    public Transform GetSensorOriginTransformInMetersFromTrackerOrigin()
    {
        var newGO = new GameObject("TrackerGO");
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this);  return newGO.transform; }
        StreamEngine.tobii_geometry_mounting_t geometryMounting;
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        error = StreamEngine.Interop.tobii_get_geometry_mounting(Device, out geometryMounting);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_geometry_mounting(this.Device, out geometryMounting) ");
            return newGO.transform;
        }
        newGO.transform.localPosition = TobiiVector3AsUnityVector3(geometryMounting.internal_offset_mm_xyz) / 1000f;
        newGO.transform.localPosition = new Vector3(newGO.transform.localPosition.x, -newGO.transform.localPosition.y, -newGO.transform.localPosition.z);
        newGO.transform.localRotation = Quaternion.Euler(-geometryMounting.angle_deg,0, 0);
        return newGO.transform;
    }

    /// <summary>
    /// Like the sensor-origin method, but uses the external offset and applies no rotation; it also
    /// creates a new GameObject each call.
    /// </summary>
    public Transform GetExternalPositionTransformInMetersFromBottomOfScreen()
    {
        var newGO = new GameObject("TrackerGO");
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this);  return newGO.transform; }
        StreamEngine.tobii_geometry_mounting_t geometryMounting;
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        error = StreamEngine.Interop.tobii_get_geometry_mounting(Device, out geometryMounting);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_geometry_mounting(this.Device, out geometryMounting) ");
            return newGO.transform;
        }
        newGO.transform.localPosition = TobiiVector3AsUnityVector3(geometryMounting.external_offset_mm_xyz) / 1000f;
        newGO.transform.localPosition = new Vector3(newGO.transform.localPosition.x, -newGO.transform.localPosition.y, -newGO.transform.localPosition.z);
        return newGO.transform;
    }

    /// <summary>
    /// Returns an empty string when not connected or on error, which GetDisplayIdBase also maps to
    /// an empty base.
    /// </summary>
    public string GetDisplayId()
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return ""; }
        string str = "";
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        error = StreamEngine.Interop.tobii_get_display_id(Device, out str);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_display_id(this.Device, out str)");
            return "";
        }
        Debug.Log("Getting Display ID = " + str);
        return str;
    }

    /// <summary>
    /// A display ID has the form base##key:value#key:value; "flip" is the one key carried across a
    /// change of base.
    /// </summary>
    public const string DisplayIdFlipKey = "flip";
    private const string DisplayIdSeparator = "##";

    public void SetDisplayId(string displayID)
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return; }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;

        // Preserve values from current displayID if newDisplayID is same but has no multivalue payload
        string oldDisplayID = GetDisplayId();
        // Same base and the new ID has no payload: the stored ID with its payload is kept.
        // Example: stored "X##flip:1", new "X" gives "X##flip:1". Same base with a payload uses
        // the new ID as given.
        if (GetDisplayIdBase(displayID) == GetDisplayIdBase(oldDisplayID))
        {
            if (displayID == GetDisplayIdBase(displayID))
            {
                displayID = oldDisplayID;
            }
        }
        else
        {
            // Preserve flip value
            string oldFlipValue = GetDisplayIdValue(oldDisplayID, DisplayIdFlipKey);
            // A different base inherits only the old flip value. Example: stored "X##flip:1", new
            // "Y" gives "Y##flip:1".
            if (!string.IsNullOrEmpty(oldFlipValue))
            {
                displayID = SetDisplayIdValue(displayID, DisplayIdFlipKey, oldFlipValue);
            }
        }

        Debug.Log("Setting Display ID = " + displayID);
        error = StreamEngine.Interop.tobii_set_display_id(Device, displayID);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_display_id(this.Device, out str)");
            return;
        }
    }

    /// <summary>
    /// Returns the text before the first "##", the whole ID when there is none, or an empty string
    /// for null or empty.
    /// </summary>
    public static string GetDisplayIdBase(string displayID)
    {
        if (string.IsNullOrEmpty(displayID))
        {
            return "";
        }

        var separatorIdx = displayID.IndexOf(DisplayIdSeparator, StringComparison.Ordinal);
        if (separatorIdx >= 0)
        {
            return displayID.Substring(0, separatorIdx);
        }

        return displayID;
    }

    /// <summary>
    /// Parses the payload after the first "##" into an ordinally sorted map. Parts are split on '#'
    /// and then at their first ':'; parts with no ':' or with ':' first are dropped, and later
    /// duplicate keys overwrite earlier ones. Example: "X##b:2#a:1:z" gives a→"1:z", b→"2".
    /// </summary>
    private static SortedDictionary<string, string> GetDisplayIdValues(string displayID)
    {
        var values = new SortedDictionary<string, string>(StringComparer.Ordinal);

        var separatorIdx = string.IsNullOrEmpty(displayID) ? -1 : displayID.IndexOf(DisplayIdSeparator, StringComparison.Ordinal);
        if (separatorIdx < 0)
        {
            return values;
        }

        var payload = displayID.Substring(separatorIdx + DisplayIdSeparator.Length);
        var valueParts = payload.Split('#');
        foreach (var valuePart in valueParts)
        {
            var separatorValue = valuePart.IndexOf(':');
            if (separatorValue > 0)
            {
                values[valuePart.Substring(0, separatorValue)] = valuePart.Substring(separatorValue + 1);
            }
        }

        return values;
    }

    public static string GetDisplayIdValue(string displayID, string key)
    {
        var values = GetDisplayIdValues(displayID);
        // Returns null when the key is absent.
        return values.TryGetValue(key , out var value)  ? value : null;
    }

    /// <summary>
    /// Sets or adds one key and rebuilds the ID with the keys in ordinal order; keys whose value is
    /// null or empty are left out, so an empty value removes a key. Example: ("X##b:2","a","1")
    /// gives "X##a:1#b:2", and with no values left the result is just the base.
    /// </summary>
    public static string SetDisplayIdValue(string displayID, string key, string value)
    {
        var values = GetDisplayIdValues(displayID);
        values[key] = value;

        var valuesCollection = new List<string>();
        foreach (var pair in values)
        {
            if (!string.IsNullOrEmpty(pair.Value))
            {
                valuesCollection.Add($"{pair.Key}:{pair.Value}");
            }
        }

        return $"{GetDisplayIdBase(displayID)}{(valuesCollection.Count > 0 ? $"{DisplayIdSeparator}{string.Join("#", valuesCollection)}" : "")}";
    }

    /// <summary>
    /// Writes the ID unchanged, without the merging that SetDisplayId does, and returns silently
    /// when not connected.
    /// </summary>
    public void SetDisplayIdRaw(string displayID)
    {
        if (IsConnected == false) { return; }
        Debug.Log("Setting Display ID = " + displayID);
        var error = StreamEngine.Interop.tobii_set_display_id(Device, displayID);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
    {
        Debug.Log("Error: " + error.ToString() + " :Interop.tobii_set_display_id(this.Device, displayID)");
    }
    }

    public void SetEnabledEye(StreamEngine.tobii_enabled_eye_t enabled_eye)
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false" + this); return; }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        Debug.Log("Setting which eye to use");
        error = StreamEngine.Interop.tobii_set_enabled_eye(Device, enabled_eye);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_set_enabled_eye(this.Device, enabled_eye)");
            return;
        }
    }

    /// <summary>
    /// When not connected, the out value is set to the left eye only so it is assigned, and false
    /// is returned.
    /// </summary>
    public bool GetEnabledEye(out StreamEngine.tobii_enabled_eye_t enabled_eye)
    {
        if (IsConnected == false) { Debug.Log("Error: this.IsConnected == false"+ this); enabled_eye = StreamEngine.tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT; return false; }
        var error = StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR;
        error = StreamEngine.Interop.tobii_get_enabled_eye(Device, out enabled_eye);
        if (error != StreamEngine.tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log("Error: " + error.ToString() + " :Interop.tobii_get_enabled_eye(this.Device, out enabled_eye)");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true without any native call when there is no device or no calibration was started,
    /// so stopping twice is harmless.
    /// </summary>
    public bool StopCalibration()
    {
        Debug.Log($"StopCalibration");

        if (Device == IntPtr.Zero)
        {
            return true;
        }
        if (!IsCalibrationStarted)
        {
            return true;
        }

        var error = StreamEngine.Interop.tobii_calibration_stop(Device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error stopping calibration: {error}");
            return false;
        }
        IsCalibrationStarted = false;
        return true;
    }

    /// <summary>
    /// Runs the start call on a worker task and polls it each frame; success stays false until the
    /// task ends, then takes its result.
    /// </summary>
    public IEnumerator StartCalibrationRoutine(Tobii.ReferenceBool success)
    {
        Debug.Log($"StopCalibrationRoutine");

        var task = Task.Run(() => { return StartCalibrationTask(); });
        success.Value = false;
        while (!task.IsCompleted)
        {
            yield return null;
        }
        success.Value = task.Result;
    }

    /// <summary>
    /// Sets IsCalibrationStarted on the worker thread once the device accepts the start for both
    /// eyes; StopCalibration and StopCalibrationTask read this flag.
    /// </summary>
    private Task<bool> StartCalibrationTask()
    {
        Debug.Log($"StartCalibration");

        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(false);
        }

        var error = StreamEngine.Interop.tobii_calibration_start(Device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error starting calibration: {error}");
            return Task.FromResult(false);
        }

        IsCalibrationStarted = true;
        return Task.FromResult(true);
    }

    public IEnumerator ClearCalibrationRoutine(Tobii.ReferenceBool success)
    {
        Debug.Log($"ClearCalibrationRoutine");

        var task = Task.Run(() => { return ClearCalibrationTask(); });
        success.Value = false;
        while (!task.IsCompleted)
        {
            yield return null;
        }
        success.Value = task.Result;
    }

    private Task<bool> ClearCalibrationTask()
    {
        Debug.Log($"ClearCalibrationTask");

        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(false);
        }

        var error = StreamEngine.Interop.tobii_calibration_clear(Device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error clearing calibration: {error}");
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    /// <summary>
    /// Waits one frame before starting the worker task, then polls it like the other calibration
    /// routines.
    /// </summary>
    public IEnumerator CollectCalibrationDataRoutine(Vector2 stimuliPositionShown, Tobii.ReferenceBool success)
    {
        Debug.Log($"CollectCalibrationDataRoutine" + stimuliPositionShown.ToString());

        yield return null;

        var task = Task.Run(() => { return CollectCalibrationDataTask(stimuliPositionShown); });
        success.Value = false;
        while (!task.IsCompleted)
        {
            yield return null;
        }
        success.Value = task.Result;
    }

    private Task<bool> CollectCalibrationDataTask(Vector2 stimuliPositionShown)
    {
        Debug.Log($"CollectCalibrationDataTask");

        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(false);
        }

        // Assumes a 0..1 position and flips y before sending it. Example: (0.2,0.1) is sent as
        // (0.2,0.9).
        var error = StreamEngine.Interop.tobii_calibration_collect_data_2d(Device, stimuliPositionShown.x, 1.0f -  stimuliPositionShown.y);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error calibration collect2d: {error}");
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    public IEnumerator ComputeAndApplyCalibrationRoutine(Tobii.ReferenceBool success)
    {
        Debug.Log($"ComputeAndApplyCalibrationRoutine");

        var task = Task.Run(() => { return ComputeAndApplyCalibrationTask(); });
        success.Value = false;
        while (!task.IsCompleted)
        {
            yield return null;
        }
        success.Value = task.Result;
    }

    private Task<bool> ComputeAndApplyCalibrationTask()
    {
        Debug.Log($"ComputeAndApplyCalibrationTask");

        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(false);
        }

        var error = StreamEngine.Interop.tobii_calibration_compute_and_apply(Device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error calibration compute and apply: {error}");
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    public IEnumerator StopCalibrationRoutine(Tobii.ReferenceBool success)
    {
        Debug.Log($"StopCalibrationRoutine");

        var task = Task.Run(() => { return StopCalibrationTask(); });
        success.Value = false;
        while (!task.IsCompleted)
        {
            yield return null;
        }
        success.Value = task.Result;
    }

    /// <summary>
    /// Same rules as StopCalibration, run on a worker task: no device or no active calibration
    /// counts as success.
    /// </summary>
    private Task<bool> StopCalibrationTask()
    {
        Debug.Log($"StopCalibrationTask");

        if (Device == IntPtr.Zero)
        {
            return Task.FromResult(true);
        }
        if (!IsCalibrationStarted)
        {
            return Task.FromResult(true);
        }

        var error = StreamEngine.Interop.tobii_calibration_stop(Device);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log($"Error stopping calibration: {error}");
            return Task.FromResult(false);
        }

        IsCalibrationStarted = false;
        return Task.FromResult(true);
    }

    /// <summary>
    /// Both info getters log and return false on error; the out value is whatever the native call
    /// produced.
    /// </summary>
    public bool GetTobiiDeviceInfo(out tobii_device_info_t deviceInfo)
    {
        var error = StreamEngine.Interop.tobii_get_device_info(Device, out deviceInfo);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to get device info. " + error);
            return false;
        }

        return true;
    }

    public bool GetTobiiDeviceName(out string strDeviceName)
    {
        var error = StreamEngine.Interop.tobii_get_device_name(Device, out strDeviceName);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            UnityEngine.Debug.LogError("Failed to get device name. " + error);
            return false;
        }

        return true;
    }

    private Vector3 TobiiVector3AsUnityVector3(TobiiVector3 tv3)
    {
        return new Vector3(tv3.x, tv3.y, tv3.z);
    }

    /// <summary>
    /// Converts a physical size in cm to a world distance at the given camera depth. A width under
    /// 0.1 m, including the (0,0) error result, is replaced by an estimate from rendering width and
    /// DPI: 1920 px at 96 dpi is 37.8 px/cm, giving 0.508 m. Then 1920 px across 52 cm is 36.9
    /// px/cm, so 2 cm is 73.8 px, and the method returns the world distance between screen x 0 and
    /// x 73.8 at that depth.
    /// </summary>
    public float GetWorldScaleFromCM(float distanceInMeters, UnityEngine.Camera cam, float sizeInCM)
    {
        float displayWidthInMeters = GetDisplayAreaInMeters().x;
        if (displayWidthInMeters < 0.1f)
        { displayWidthInMeters = ((Display.displays[cam.targetDisplay].renderingWidth / ((Screen.dpi / 2.54f))) / 100.0f); }
        float displayWidthInCM = displayWidthInMeters * 100.0f;
        float numpixels = (Display.displays[cam.targetDisplay].renderingWidth / displayWidthInCM) * sizeInCM;
        Vector3 v1 = cam.ScreenToWorldPoint(new Vector3(0, 0, distanceInMeters));
        Vector3 v2 = cam.ScreenToWorldPoint(new Vector3(numpixels, 0, distanceInMeters));
        return Vector3.Distance(v1, v2);

    }

    private static long StopStopwatch(Stopwatch stopwatch)
    {
        stopwatch.Stop();
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Reset before Start so a reused Stopwatch measures only this connection attempt.
    /// </summary>
    private static void StartStopwatch(Stopwatch stopwatch)
    {
        stopwatch.Reset();
        stopwatch.Start();
    }
}
