/*
 * Destroys its GameObject once countdownTimeInSeconds of scaled game time have passed.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{

    public float countdownTimeInSeconds = 3f;

    void Update()
    {
        countdownTimeInSeconds -= Time.deltaTime;
        // The test is strictly below zero, so destruction happens on the first frame after the
        // time runs out.
        if( countdownTimeInSeconds < 0f )
        {
            Destroy(gameObject);
        }
    }
}
