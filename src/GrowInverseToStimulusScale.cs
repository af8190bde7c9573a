/*
 * Scales this object to scaleFactor times the stimulus's starting scale, minus the stimulus's
 * current scale. With factor 1 and a starting scale of 1, a stimulus at 0.3 gives 0.7, so this
 * object grows as the stimulus shrinks.
 */
using UnityEngine;

public class GrowInverseToStimulusScale : MonoBehaviour
{

    [SerializeField]
    private Transform stimulus;
    [SerializeField]
    private float scaleFactor = 1;

    Vector3 saveStimulusScale;
    void Start()
    {
        saveStimulusScale = stimulus.localScale;
    }

    void Update()
    {
        transform.localScale = scaleFactor * saveStimulusScale - stimulus.localScale;
    }
}
