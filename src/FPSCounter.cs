using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{

    private float lastUpdateTime;
    private int frameCount;
    private float currentFrameRate;
    private GUIStyle guiStyle = new GUIStyle();
    public bool bEnabled;


    // Start is called before the first frame update
    void Start()
    {
        guiStyle.fontSize = 24;
        guiStyle.normal.textColor = Color.white;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            // Ctrl+F toggles the counter.
            if (Input.GetKeyDown(KeyCode.F))
            {
                bEnabled = !bEnabled;
            }
        }
        // While disabled, no frames are counted. The first reading after re-enabling therefore
        // spans the whole gap since the last refresh and reads low.
        if( ! bEnabled )
        {
            return;
        }

        frameCount++; // Increment the frame count

        // Check if it's time to update the frame rate
        float elapsedTime = Time.time - lastUpdateTime;
        // The average is refreshed at most every half second. Example: 30 frames in 0.5 s gives
        // 60.
        if (elapsedTime >= 0.5f)
        {
            // Calculate the average frame rate
            currentFrameRate = frameCount / elapsedTime;

            // Reset the frame count and update the last update time
            frameCount = 0;
            lastUpdateTime = Time.time;
        }
    }

    void OnGUI()
    {
        if (bEnabled)
        {
            // Draw the frame rate text on the screen
            GUI.Label(new Rect(10, 10, 100, 20), "FPS: " + currentFrameRate.ToString("0"), guiStyle);
        }

    }
}
