// Stand-in for the eye tracker library's types (namespace Tobii.StreamEngine): the enums, structs and
// callback delegates that the scripts name. Only the members the scripts use, plus the values the
// simulated tracker returns.
using System;

namespace Tobii.StreamEngine
{
    public enum tobii_error_t
    {
        /// <summary>
        /// The library's enum has more codes, such as TOBII_ERROR_INTERNAL right after
        /// TOBII_ERROR_NO_ERROR, so these members keep the library's names but not its numeric
        /// values.
        /// </summary>
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_CONNECTION_FAILED,
        TOBII_ERROR_INVALID_PARAMETER,
        TOBII_ERROR_OPERATION_FAILED,
        TOBII_ERROR_ALREADY_SUBSCRIBED,
        TOBII_ERROR_NOT_SUBSCRIBED,
        TOBII_ERROR_CALIBRATION_ALREADY_STARTED,
        TOBII_ERROR_CALIBRATION_NOT_STARTED,
        TOBII_ERROR_CALIBRATION_BUSY,
        TOBII_ERROR_INSUFFICIENT_LICENSE,
    }

    public enum tobii_validity_t
    {
        TOBII_VALIDITY_INVALID,
        TOBII_VALIDITY_VALID,
    }

    public enum tobii_enabled_eye_t
    {
        TOBII_ENABLED_EYE_LEFT,
        TOBII_ENABLED_EYE_RIGHT,
        TOBII_ENABLED_EYE_BOTH,
    }

    public enum tobii_user_presence_status_t
    {
        /// <summary>
        /// The library's enum also has an unknown status ahead of these two, which this stub cannot
        /// report.
        /// </summary>
        TOBII_USER_PRESENCE_STATUS_AWAY,
        TOBII_USER_PRESENCE_STATUS_PRESENT,
    }

    /// <summary>OK must stay first (0): callers use FirstOrDefault.</summary>
    public enum tobii_license_validation_result_t
    {
        TOBII_LICENSE_VALIDATION_RESULT_OK = 0,
        TOBII_LICENSE_VALIDATION_RESULT_TAMPERED,
    }

    [Serializable]
    public struct TobiiVector2
    {
        public float x, y;
    }

    /// <summary>Exactly x, y, z: callers assign the fields one by one to an unassigned local.</summary>
    [Serializable]
    public struct TobiiVector3
    {
        public float x, y, z;
    }

    public struct tobii_device_info_t
    {
        public string serial_number, model, generation, firmware_version, integration_id,
            hw_calibration_version, hw_calibration_date, lot_id, integration_type, runtime_build_version;
    }

    [Serializable]
    public struct tobii_display_area_t
    {
        public TobiiVector3 top_left_mm_xyz, top_right_mm_xyz, bottom_left_mm_xyz;
    }

    public struct tobii_geometry_mounting_t
    {
        public float angle_deg;
        public TobiiVector3 internal_offset_mm_xyz, external_offset_mm_xyz;
    }

    public struct tobii_gaze_point_t
    {
        public long timestamp_us;
        public tobii_validity_t validity;
        public TobiiVector2 position;
    }

    public struct tobii_gaze_origin_t
    {
        public long timestamp_us;
        public tobii_validity_t left_validity, right_validity;
        public TobiiVector3 left, right;
    }

    public struct tobii_head_pose_t
    {
        public long timestamp_us;
        public tobii_validity_t position_validity, rotation_x_validity, rotation_y_validity, rotation_z_validity;
        public TobiiVector3 position_xyz, rotation_xyz;
    }

    public struct tobii_user_position_guide_t
    {
        public long timestamp_us;
        public tobii_validity_t left_position_validity, right_position_validity;
        public TobiiVector3 left_position_normalized_xyz, right_position_normalized_xyz;
    }

    public delegate void tobii_user_presence_callback_t(tobii_user_presence_status_t status, long timestamp_us, IntPtr user_data);
    public delegate void tobii_gaze_point_callback_t(ref tobii_gaze_point_t gaze_point, IntPtr user_data);
    public delegate void tobii_head_pose_callback_t(ref tobii_head_pose_t head_pose, IntPtr user_data);
    public delegate void tobii_gaze_origin_callback_t(ref tobii_gaze_origin_t gaze_origin, IntPtr user_data);
    public delegate void tobii_user_position_guide_callback_t(ref tobii_user_position_guide_t data, IntPtr user_data);
}
