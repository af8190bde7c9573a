/*
 * Every frame, copies this object's BoxCollider size into the local scale of the assigned
 * transparent cube.
 */
using UnityEngine;

public class CubeThatFollowsCollider : MonoBehaviour
{
    public Transform transparentCube;
    BoxCollider collider;

    void Start()
    {
        // Needs a BoxCollider on the same object; without one, collider stays null and Update
        // throws.
        collider = GetComponent<BoxCollider>();
    }

    void Update()
    {
        transparentCube.localScale = collider.size;
    }
}
