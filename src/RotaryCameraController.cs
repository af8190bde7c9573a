/*
 * Eases this object's Y rotation toward the slider value and keeps the X and Z angles.
 */
using UnityEngine;

public class RotaryCameraController : MonoBehaviour
{
    float smoothedRotation;
    public float smoothing = 0.1f;
    float rot;
    float refRotation;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // refRotation carries the damping velocity between frames.
        smoothedRotation = Mathf.SmoothDamp(smoothedRotation, rot, ref refRotation, smoothing);
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, smoothedRotation, transform.localEulerAngles.z);
    }

    public void OnModelRotateSliderChanged(float val)
    {
        rot = val;
    }
}
