/*
 * Every frame, spins three cluster transforms about their own up and left axes, with the left turn
 * at half the rate.
 */
using UnityEngine;

public class CalibrationCluster : MonoBehaviour
{

    public Transform cluster1, cluster2, cluster3;

    public float spinSpeed = 0.1f;

    // Update is called once per frame
    void Update()
    {
        // The angle is in degrees per frame, not per second: at 60 fps a spinSpeed of 0.1 gives 6
        // degrees a second about up.
        cluster1.Rotate(Vector3.up, spinSpeed);
        cluster1.Rotate(Vector3.left, spinSpeed / 2);
        cluster2.Rotate(Vector3.up, spinSpeed);
        cluster2.Rotate(Vector3.left, spinSpeed / 2);
        cluster3.Rotate(Vector3.up, spinSpeed);
        cluster3.Rotate(Vector3.left, spinSpeed / 2);
    }
}
