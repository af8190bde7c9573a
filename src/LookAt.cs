/*
 * Each LateUpdate, turns this object to face transformToLookAt while enabled is true.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
    public bool enabled = true;
    public Transform transformToLookAt;

    void LateUpdate()
    {
        if (enabled)
        {
            transform.LookAt(transformToLookAt);
        }
    }
}
