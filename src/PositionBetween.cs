/*
 * Each LateUpdate, places this object at the midpoint of a and b, shifted by Offset.
 */
using UnityEngine;

public class PositionBetween : MonoBehaviour {

    public Transform a, b;
    public Vector3 Offset = Vector3.zero;

    void Start(){
        
    }

    void LateUpdate() {

        transform.position = ((a.position + b.position) / 2) + Offset;
    }
}
