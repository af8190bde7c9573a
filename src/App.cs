/*
 * Fetches the eye-tracker device singleton and loads the Main scene on top of the current one.
 * Ctrl+W saves the tracker display area to JSON. Ctrl+R reads it back, applies it and reloads
 * Main.
 */
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main application class.
/// Loads the scene Main additively.
/// </summary>
public class App : MonoBehaviour
{
    private StreamEngineDeviceSingleton streamEngineDevice;

    void Start()
    {
        streamEngineDevice = Singleton<StreamEngineDeviceSingleton>.Instance;
        SceneManager.LoadScene("Main", LoadSceneMode.Additive);
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.W))
            {
                streamEngineDevice.WriteTobiiDisplayAreaToJson();
            }
            if (Input.GetKeyDown(KeyCode.R))
            {
                var displayArea = streamEngineDevice.ReadTobiiDisplayAreaFromJson();
                streamEngineDevice.SetTobiiDisplayArea(displayArea);

                // Main is unloaded and loaded again so its objects start over with the newly
                // applied display area.
                SceneManager.UnloadScene("Main");
                SceneManager.LoadScene("Main", LoadSceneMode.Additive);
            }
        }
    }
}
