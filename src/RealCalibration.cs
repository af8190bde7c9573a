/*
 * Drives a Tobii CalibrationFlow from the keyboard, each step run as a coroutine: A starts, space
 * calibrates testCalPoint, B applies and C cancels.
 */
using UnityEngine;
using Tobii.XR;

public class RealCalibration : MonoBehaviour
{
    private CalibrationFlow _calibrationFlow;
    public Transform testCalPoint;

    // Start is called before the first frame update
    void Start()
    {
        _calibrationFlow = new CalibrationFlow();
    }

    void OnDestroy(){
        // Runs the cancel enumerator to completion in place rather than as a coroutine, so it
        // finishes during destruction. Yielded values are not waited on.
        var enumerator = _calibrationFlow.CancelCalibration();
        while(enumerator.MoveNext()){ 
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A)){
            print("A key was pressed");
            StartCoroutine(_calibrationFlow.StartCalibration());
        }

        if (Input.GetKeyDown("space")){
            print("space key was pressed");
            // Viewport coordinates put x and y in the range 0 to 1 across the main camera's view.
            Vector3 screenPos = Camera.main.WorldToViewportPoint(testCalPoint.position);
            StartCoroutine(_calibrationFlow.CalibratePoint(screenPos));
        }

        if (Input.GetKeyDown(KeyCode.B)){
            print("B key was pressed");
            StartCoroutine(_calibrationFlow.ApplyCalibration());
        }

        if (Input.GetKeyDown(KeyCode.C)){
            print("C key was pressed");
            StartCoroutine(_calibrationFlow.CancelCalibration());
        }
    }

}
