// Stand-in for the eye tracker library's functions (Tobii.StreamEngine.Interop). They work on the
// simulated trackers of Stubs.Hardware.Current: handles, streams and calibration are kept here, the
// trackers' settings and samples are read from and written to their TrackerSpec. One lock guards it
// all, as callers use it from worker threads. Licence keys are always refused.
using System;
using System.Collections.Generic;
using Stubs;

namespace Tobii.StreamEngine
{
    public static class Interop
    {
        public enum tobii_field_of_use_t
        {
            TOBII_FIELD_OF_USE_INTERACTIVE,
            TOBII_FIELD_OF_USE_ANALYTICAL,
        }

        const tobii_error_t Ok = tobii_error_t.TOBII_ERROR_NO_ERROR;
        const tobii_error_t Invalid = tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
        const int PresenceStream = 0, GazePointStream = 1, GazeOriginStream = 2, HeadPoseStream = 3,
            GuideStream = 4, GazeDataStream = 5;
        /// <summary>Microseconds each process_callbacks call moves a device's clock on (one 60 Hz frame).</summary>
        const long FrameUs = 16667;
        const string EyePrefix = "TOBII_ENABLED_EYE_";

        class DeviceState
        {
            public TrackerSpec tracker;
            public long clock;
            public Delegate[] callbacks = new Delegate[6];
        }

        class CalibrationState
        {
            public IntPtr owner;
            public List<float[]> points = new List<float[]>();
        }

        static readonly object gate = new object();
        static readonly HashSet<IntPtr> apis = new HashSet<IntPtr>();
        static readonly Dictionary<IntPtr, DeviceState> devices = new Dictionary<IntPtr, DeviceState>();
        static readonly Dictionary<TrackerSpec, CalibrationState> calibrations = new Dictionary<TrackerSpec, CalibrationState>();
        static long lastHandle;

        /// <summary>Runs action under the lock on a known device whose tracker is plugged in.</summary>
        static tobii_error_t Do(IntPtr device, Func<DeviceState, tobii_error_t> action)
        {
            lock (gate)
            {
                if (!devices.TryGetValue(device, out DeviceState state))
                {
                    return Invalid;
                }
                return state.tracker.plugged ? action(state) : tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
            }
        }

        static tobii_error_t Read<T>(IntPtr device, Func<TrackerSpec, T> read, out T value)
        {
            T result = default(T);
            tobii_error_t error = Do(device, d => { result = read(d.tracker); return Ok; });
            value = result;
            return error;
        }

        static TobiiVector3 Vec(float[] a)
        {
            return new TobiiVector3 { x = a[0], y = a[1], z = a[2] };
        }

        static float[] Floats(TobiiVector3 v)
        {
            return new[] { v.x, v.y, v.z };
        }

        static tobii_validity_t Validity(bool valid, TrackerSpec tracker)
        {
            return valid && tracker.userPresent ? tobii_validity_t.TOBII_VALIDITY_VALID : tobii_validity_t.TOBII_VALIDITY_INVALID;
        }

        /// <summary>
        /// custom_log is ignored, so nothing is ever logged through it as the library would. The
        /// handle is just the next value of a counter that is shared with device handles.
        /// </summary>
        public static tobii_error_t tobii_api_create(out IntPtr api, object custom_log)
        {
            lock (gate)
            {
                api = new IntPtr(++lastHandle);
                apis.Add(api);
                return Ok;
            }
        }

        public static tobii_error_t tobii_api_destroy(IntPtr api)
        {
            lock (gate)
            {
                return apis.Remove(api) ? Ok : Invalid;
            }
        }

        public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> urls)
        {
            lock (gate)
            {
                urls = new List<string>();
                if (!apis.Contains(api))
                {
                    return Invalid;
                }
                foreach (TrackerSpec tracker in Hardware.Current.trackers)
                {
                    if (tracker.plugged)
                    {
                        urls.Add(tracker.url);
                    }
                }
                return Ok;
            }
        }

        /// <summary>
        /// field_of_use is ignored. A url that matches no simulated tracker, or matches one that is
        /// unplugged, gives connection failed.
        /// </summary>
        public static tobii_error_t tobii_device_create(IntPtr api, string url, tobii_field_of_use_t field_of_use, out IntPtr device)
        {
            lock (gate)
            {
                device = IntPtr.Zero;
                if (!apis.Contains(api) || url == null)
                {
                    return Invalid;
                }
                TrackerSpec tracker = Hardware.Current.trackers.Find(t => t.url == url);
                if (tracker == null || !tracker.plugged)
                {
                    return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                }
                device = new IntPtr(++lastHandle);
                devices[device] = new DeviceState { tracker = tracker };
                return Ok;
            }
        }

        /// <summary>Creates the device as tobii_device_create does and refuses every licence key given.</summary>
        public static tobii_error_t tobii_device_create_ex(IntPtr api, string url, tobii_field_of_use_t field_of_use,
            string[] license_keys, List<tobii_license_validation_result_t> license_results, out IntPtr device)
        {
            tobii_error_t error = tobii_device_create(api, url, field_of_use, out device);
            if (error == Ok)
            {
                foreach (string key in license_keys)
                {
                    license_results.Add(tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_TAMPERED);
                }
            }
            return error;
        }

        /// <summary>Also ends a calibration this device started.</summary>
        public static tobii_error_t tobii_device_destroy(IntPtr device)
        {
            lock (gate)
            {
                if (!devices.TryGetValue(device, out DeviceState state))
                {
                    return Invalid;
                }
                devices.Remove(device);
                if (calibrations.TryGetValue(state.tracker, out CalibrationState calibration) && calibration.owner == device)
                {
                    calibrations.Remove(state.tracker);
                }
                return Ok;
            }
        }

        /// <summary>
        /// Reconnect does nothing but check the device: it returns ok while the tracker is plugged
        /// in and connection failed otherwise, whereas the library tries to open the connection
        /// again.
        /// </summary>
        public static tobii_error_t tobii_device_reconnect(IntPtr device)
        {
            return Do(device, d => Ok);
        }

        /// <summary>
        /// No clocks are synchronised; the call only checks the device, the same way reconnect
        /// does.
        /// </summary>
        public static tobii_error_t tobii_update_timesync(IntPtr device)
        {
            return Do(device, d => Ok);
        }

        /// <summary>
        /// Moves the device's clock on one frame and calls its subscribed callbacks with the tracker's
        /// current samples, stamped with that clock, on the calling thread and outside the lock.
        /// Samples are invalid while the user is away.
        /// </summary>
        public static tobii_error_t tobii_device_process_callbacks(IntPtr device)
        {
            Delegate[] callbacks = null;
            long now = 0;
            var presence = tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY;
            var gazePoint = new tobii_gaze_point_t();
            var gazeOrigin = new tobii_gaze_origin_t();
            var headPose = new tobii_head_pose_t();
            var guide = new tobii_user_position_guide_t();
            tobii_error_t error = Do(device, d =>
            {
                TrackerSpec t = d.tracker;
                // Each device keeps its own clock starting from zero, so its first sample is
                // stamped 16667 and its second 33334, rather than carrying system clock times as
                // the library's samples do.
                now = d.clock += FrameUs;
                callbacks = (Delegate[])d.callbacks.Clone();
                if (t.userPresent)
                {
                    presence = tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT;
                }
                gazePoint.timestamp_us = now;
                gazePoint.validity = Validity(t.gazePoint.valid, t);
                gazePoint.position = new TobiiVector2 { x = t.gazePoint.x, y = t.gazePoint.y };
                gazeOrigin.timestamp_us = now;
                gazeOrigin.left_validity = gazeOrigin.right_validity = Validity(t.gazeOrigin.valid, t);
                gazeOrigin.left = Vec(t.gazeOrigin.left);
                gazeOrigin.right = Vec(t.gazeOrigin.right);
                headPose.timestamp_us = now;
                headPose.position_validity = headPose.rotation_x_validity = headPose.rotation_y_validity =
                    headPose.rotation_z_validity = Validity(t.headPose.valid, t);
                headPose.position_xyz = Vec(t.headPose.position);
                headPose.rotation_xyz = Vec(t.headPose.rotation);
                guide.timestamp_us = now;
                guide.left_position_validity = Validity(t.userPositionGuide.leftValid, t);
                guide.right_position_validity = Validity(t.userPositionGuide.rightValid, t);
                guide.left_position_normalized_xyz = Vec(t.userPositionGuide.left);
                guide.right_position_normalized_xyz = Vec(t.userPositionGuide.right);
                return Ok;
            });
            if (error != Ok)
            {
                return error;
            }
            (callbacks[PresenceStream] as tobii_user_presence_callback_t)?.Invoke(presence, now, IntPtr.Zero);
            (callbacks[GazePointStream] as tobii_gaze_point_callback_t)?.Invoke(ref gazePoint, IntPtr.Zero);
            (callbacks[GazeOriginStream] as tobii_gaze_origin_callback_t)?.Invoke(ref gazeOrigin, IntPtr.Zero);
            (callbacks[HeadPoseStream] as tobii_head_pose_callback_t)?.Invoke(ref headPose, IntPtr.Zero);
            (callbacks[GuideStream] as tobii_user_position_guide_callback_t)?.Invoke(ref guide, IntPtr.Zero);
            return Ok;
        }

        public static tobii_error_t tobii_get_device_info(IntPtr device, out tobii_device_info_t device_info)
        {
            return Read(device, t => new tobii_device_info_t
            {
                serial_number = t.deviceInfo.serial_number,
                model = t.deviceInfo.model,
                generation = t.deviceInfo.generation,
                firmware_version = t.deviceInfo.firmware_version,
                integration_id = t.deviceInfo.integration_id,
                hw_calibration_version = t.deviceInfo.hw_calibration_version,
                hw_calibration_date = t.deviceInfo.hw_calibration_date,
                lot_id = t.deviceInfo.lot_id,
                integration_type = t.deviceInfo.integration_type,
                runtime_build_version = t.deviceInfo.runtime_build_version,
            }, out device_info);
        }

        public static tobii_error_t tobii_get_device_name(IntPtr device, out string device_name)
        {
            return Read(device, t => t.name, out device_name);
        }

        public static tobii_error_t tobii_get_display_area(IntPtr device, out tobii_display_area_t display_area)
        {
            return Read(device, t => new tobii_display_area_t
            {
                top_left_mm_xyz = Vec(t.displayArea.topLeft),
                top_right_mm_xyz = Vec(t.displayArea.topRight),
                bottom_left_mm_xyz = Vec(t.displayArea.bottomLeft),
            }, out display_area);
        }

        public static tobii_error_t tobii_set_display_area(IntPtr device, ref tobii_display_area_t display_area)
        {
            tobii_display_area_t area = display_area;
            return Do(device, d =>
            {
                d.tracker.displayArea = new DisplayAreaSpec
                {
                    topLeft = Floats(area.top_left_mm_xyz),
                    topRight = Floats(area.top_right_mm_xyz),
                    bottomLeft = Floats(area.bottom_left_mm_xyz),
                };
                return Ok;
            });
        }

        public static tobii_error_t tobii_get_geometry_mounting(IntPtr device, out tobii_geometry_mounting_t geometry_mounting)
        {
            return Read(device, t => new tobii_geometry_mounting_t
            {
                angle_deg = t.mounting.angleDeg,
                internal_offset_mm_xyz = Vec(t.mounting.internalOffset),
                external_offset_mm_xyz = Vec(t.mounting.externalOffset),
            }, out geometry_mounting);
        }

        /// <summary>
        /// The external offset is the tracker's position from the display's bottom edge centre, so
        /// that centre is at minus the offset, moved sideways by offset_x. From the bottom edge the
        /// display rises by its height, tilted towards the tracker's z by the mounting angle.
        /// </summary>
        public static tobii_error_t tobii_calculate_display_area_basic(IntPtr api, float width_mm, float height_mm,
            float offset_x_mm, ref tobii_geometry_mounting_t geometry_mounting, out tobii_display_area_t display_area)
        {
            display_area = default(tobii_display_area_t);
            lock (gate)
            {
                if (!apis.Contains(api))
                {
                    return Invalid;
                }
            }
            double angle = geometry_mounting.angle_deg * Math.PI / 180;
            TobiiVector3 offset = geometry_mounting.external_offset_mm_xyz;
            var bottomLeft = new TobiiVector3 { x = offset_x_mm - width_mm / 2 - offset.x, y = -offset.y, z = -offset.z };
            TobiiVector3 topLeft = bottomLeft;
            topLeft.y += height_mm * (float)Math.Cos(angle);
            topLeft.z += height_mm * (float)Math.Sin(angle);
            TobiiVector3 topRight = topLeft;
            topRight.x += width_mm;
            display_area.bottom_left_mm_xyz = bottomLeft;
            display_area.top_left_mm_xyz = topLeft;
            display_area.top_right_mm_xyz = topRight;
            return Ok;
        }

        public static tobii_error_t tobii_get_display_id(IntPtr device, out string display_id)
        {
            return Read(device, t => t.displayId, out display_id);
        }

        public static tobii_error_t tobii_set_display_id(IntPtr device, string display_id)
        {
            return Do(device, d => { d.tracker.displayId = display_id; return Ok; });
        }

        public static tobii_error_t tobii_get_enabled_eye(IntPtr device, out tobii_enabled_eye_t enabled_eye)
        {
            return Read(device, t => (tobii_enabled_eye_t)Enum.Parse(typeof(tobii_enabled_eye_t), EyePrefix + t.enabledEye), out enabled_eye);
        }

        public static tobii_error_t tobii_set_enabled_eye(IntPtr device, tobii_enabled_eye_t enabled_eye)
        {
            return Do(device, d => { d.tracker.enabledEye = enabled_eye.ToString().Substring(EyePrefix.Length); return Ok; });
        }

        static tobii_error_t Subscribe(IntPtr device, int stream, Delegate callback)
        {
            return Do(device, d =>
            {
                if (callback == null)
                {
                    return Invalid;
                }
                if (d.callbacks[stream] != null)
                {
                    return tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED;
                }
                d.callbacks[stream] = callback;
                return Ok;
            });
        }

        static tobii_error_t Unsubscribe(IntPtr device, int stream)
        {
            return Do(device, d =>
            {
                if (d.callbacks[stream] == null)
                {
                    return tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED;
                }
                d.callbacks[stream] = null;
                return Ok;
            });
        }

        public static tobii_error_t tobii_user_presence_subscribe(IntPtr device, tobii_user_presence_callback_t callback)
        {
            return Subscribe(device, PresenceStream, callback);
        }

        public static tobii_error_t tobii_user_presence_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, PresenceStream);
        }

        public static tobii_error_t tobii_gaze_point_subscribe(IntPtr device, tobii_gaze_point_callback_t callback)
        {
            return Subscribe(device, GazePointStream, callback);
        }

        public static tobii_error_t tobii_gaze_point_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, GazePointStream);
        }

        public static tobii_error_t tobii_gaze_origin_subscribe(IntPtr device, tobii_gaze_origin_callback_t callback)
        {
            return Subscribe(device, GazeOriginStream, callback);
        }

        public static tobii_error_t tobii_gaze_origin_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, GazeOriginStream);
        }

        public static tobii_error_t tobii_head_pose_subscribe(IntPtr device, tobii_head_pose_callback_t callback)
        {
            return Subscribe(device, HeadPoseStream, callback);
        }

        public static tobii_error_t tobii_head_pose_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, HeadPoseStream);
        }

        public static tobii_error_t tobii_user_position_guide_subscribe(IntPtr device, tobii_user_position_guide_callback_t callback)
        {
            return Subscribe(device, GuideStream, callback);
        }

        public static tobii_error_t tobii_user_position_guide_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, GuideStream);
        }

        /// <summary>Nothing subscribes to the gaze data stream, so this always reports not subscribed.</summary>
        public static tobii_error_t tobii_gaze_data_unsubscribe(IntPtr device)
        {
            return Unsubscribe(device, GazeDataStream);
        }

        /// <summary>
        /// enabled_eye is ignored. Only one calibration can run per tracker, and a second start
        /// fails even when it comes from another device handle on the same tracker.
        /// </summary>
        public static tobii_error_t tobii_calibration_start(IntPtr device, tobii_enabled_eye_t enabled_eye)
        {
            return Do(device, d =>
            {
                if (calibrations.ContainsKey(d.tracker))
                {
                    return tobii_error_t.TOBII_ERROR_CALIBRATION_ALREADY_STARTED;
                }
                calibrations[d.tracker] = new CalibrationState { owner = device };
                return Ok;
            });
        }

        /// <summary>Runs action on the calibration started on the device's tracker.</summary>
        static tobii_error_t Calibrating(IntPtr device, Func<TrackerSpec, CalibrationState, tobii_error_t> action)
        {
            return Do(device, d => calibrations.TryGetValue(d.tracker, out CalibrationState calibration)
                ? action(d.tracker, calibration)
                : tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED);
        }

        public static tobii_error_t tobii_calibration_stop(IntPtr device)
        {
            return Calibrating(device, (t, c) => { calibrations.Remove(t); return Ok; });
        }

        /// <summary>Discards the points collected and the calibration the tracker holds.</summary>
        public static tobii_error_t tobii_calibration_clear(IntPtr device)
        {
            return Calibrating(device, (t, c) =>
            {
                c.points.Clear();
                t.calibration = new List<float[]>();
                return Ok;
            });
        }

        /// <summary>
        /// Only the point is stored; no gaze is sampled there, whereas the library collects the
        /// user's gaze data at that point.
        /// </summary>
        public static tobii_error_t tobii_calibration_collect_data_2d(IntPtr device, float x, float y)
        {
            return Calibrating(device, (t, c) =>
            {
                if (x < 0 || x > 1 || y < 0 || y > 1)
                {
                    return Invalid;
                }
                c.points.Add(new[] { x, y });
                return Ok;
            });
        }

        /// <summary>
        /// Nothing is computed: the collected points become the tracker's calibration as they are,
        /// so three collected points leave three x, y pairs in TrackerSpec.calibration, whereas the
        /// library computes a calibration from the gaze data.
        /// </summary>
        public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr device)
        {
            return Calibrating(device, (t, c) =>
            {
                if (c.points.Count == 0)
                {
                    return tobii_error_t.TOBII_ERROR_OPERATION_FAILED;
                }
                t.calibration = new List<float[]>(c.points);
                return Ok;
            });
        }
    }
}
