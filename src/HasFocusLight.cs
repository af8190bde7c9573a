using UnityEngine;

/// <summary>
/// Keeps the light on only while the stimulus point has focus. Without a stimulus point the light
/// keeps its current state.
/// </summary>
public class HasFocusLight : MonoBehaviour
{
    [SerializeField] Tobii.StimulusPoint stimulusPoint;
    [SerializeField] Light light;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(stimulusPoint == null)
        {
            return;
        }

        light.enabled = stimulusPoint.HasFocus;
    }
}
