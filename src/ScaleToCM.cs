/*
 * Sizes box so that its width shows sizeInCM on screen, using the display's pixels per centimetre.
 */
using UnityEngine;
using Tobii.XR;

public class ScaleToCM : MonoBehaviour
{
    public Transform box;
    public float sizeInCM = 7;
    float x = 383.51f;
    float scalefactor;
    private StreamEngineDeviceSingleton streamEngineDevice;

    void Start()
    {

        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;
        float widthInMeters = streamEngineDevice.GetDisplayAreaInMeters().x;

        if (widthInMeters < 0.1f)
        {
            // Fallback when the tracker reports no usable width: 1920 px at 96 dpi is 1920/37.8 ≈
            // 50.8 cm, or 0.508 m.
            widthInMeters = (Display.displays[Camera.main.targetDisplay].renderingWidth / (Screen.dpi /2.54f)) / 100;
        }

        float widthInCentimeters = (widthInMeters * 100);

        // Pixels per centimetre. The same example gives 1920/50.8 ≈ 37.8.
        scalefactor = Display.displays[Camera.main.targetDisplay].renderingWidth / widthInCentimeters;

    }

    // Update is called once per frame
    void Update()
    {
        float scaleVal = (sizeInCM * scalefactor) / x;
        box.localScale = new Vector3(scaleVal, scaleVal, 0.1f);
    }
}
