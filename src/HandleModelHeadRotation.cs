/*
 * Drives a model's head, neck and optional shoulder bones from the eye tracker's head pose. Update
 * converts a valid pose from radians to degrees, adding a tilt that Ctrl+= and Ctrl+- change in
 * 2-degree steps, and keeps the last value when the pose is invalid. LateUpdate smooths that
 * target per axis, remaps and optionally mirrors the axes, and splits the result across the bones.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandleModelHeadRotation : MonoBehaviour
{
    public Transform HeadBone;
    public Transform NeckBone;
    public Transform ShoulderBone;
    public float tilt = 0f;

    /// <summary>
    /// These are hysteresis thresholds in degrees. A shoulder axis flips to ±180 once its angle
    /// exceeds flipAngle and returns to 0 only after dropping below unflipAngle, so angles between
    /// 80 and 100 don't toggle every frame.
    /// </summary>
    public float flipAngle = 100f;
    public float unflipAngle = 80f;
    public float rotationSmoothing = 0.1f;
    public bool mirror = true;

    private Vector3 headRot;
    private Vector3 V3degrees; //The head pose converted to degrees
    private Vector3 rotationalVelocity;

    private Vector3 shoulderFlip;
    private Quaternion shoulderBaseRotation;
    private StreamEngineDeviceSingleton streamEngineDevice;


    // Start is called before the first frame update
    void Start()
    {
        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;
        if (ShoulderBone != null)
        {
            shoulderBaseRotation = ShoulderBone.localRotation;
        }
    }

    // Update is called once per frame
    void Update()
    {
        Tobii_HeadPose headPose = streamEngineDevice.HeadPose;
        if (headPose.IsValid)
        {
            V3degrees = new Vector3(-headPose.Rotation.x * Mathf.Rad2Deg + tilt, headPose.Rotation.y * Mathf.Rad2Deg, headPose.Rotation.z * Mathf.Rad2Deg);
        }


        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Equals))
            {
                tilt -= 2;
            } else
                if(Input.GetKeyDown(KeyCode.Minus))
            {
                tilt += 2;
            }

        }
    }

    void LateUpdate()
    {
        // SmoothDampAngle eases toward the target over about rotationSmoothing seconds along the
        // shortest arc. DeltaAngle(0, a) then wraps the result into -180..180, so the later sign
        // and magnitude tests work.
        headRot = new Vector3(
                Mathf.DeltaAngle(0f, Mathf.SmoothDampAngle(headRot.x, V3degrees.x, ref rotationalVelocity.x, rotationSmoothing)),
                Mathf.DeltaAngle(0f, Mathf.SmoothDampAngle(headRot.y, V3degrees.y, ref rotationalVelocity.y, rotationSmoothing)),
                Mathf.DeltaAngle(0f, Mathf.SmoothDampAngle(headRot.z, V3degrees.z, ref rotationalVelocity.z, rotationSmoothing))
            );

        Vector3 rotation = new Vector3((mirror ? -1 : 1) * headRot.y, (mirror ? 1 : -1) * headRot.z, headRot.x);

        if (ShoulderBone != null)
        {
            shoulderFlip = new Vector3(
                    UpdateFlip(shoulderFlip.x, rotation.x),
                    UpdateFlip(shoulderFlip.y, rotation.y),
                    UpdateFlip(shoulderFlip.z, rotation.z)
                );
            // Expresses the head rotation relative to the flipped shoulder. For example, an angle
            // of 120 flips to 180 and leaves DeltaAngle(180, 120) = -60 for the head and neck.
            rotation = new Vector3(
                    Mathf.DeltaAngle(shoulderFlip.x, rotation.x),
                    Mathf.DeltaAngle(shoulderFlip.y, rotation.y),
                    Mathf.DeltaAngle(shoulderFlip.z, rotation.z)
                );
            ShoulderBone.localRotation = shoulderBaseRotation * Quaternion.Euler(shoulderFlip);
        }

        // The head gets two thirds of the rotation and the neck two fifths.
        HeadBone.localEulerAngles = rotation / 1.5f;
        NeckBone.localEulerAngles = rotation / 2.5f;
    }

    private float UpdateFlip(float currentFlip, float angle)
    {
        if (currentFlip == 0)
        {
            if (Mathf.Abs(angle) > flipAngle)
            {
                return Mathf.Sign(angle) * 180f;
            }
            return 0;
        }

        if (Mathf.Abs(angle) < unflipAngle)
        {
            return 0;
        }

        return currentFlip;
    }
}
