/*
 * An empty MonoBehaviour: its Start and Update do nothing.
 */
using UnityEngine;

public class CalibrationSphere : MonoBehaviour
{
    void Start()
    {
        
    }


    void Update()
    {
        
    }
}
