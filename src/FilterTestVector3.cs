/*
 * Holds a linear remap helper and a per-axis OneEuroFilter smoother for a transform's local
 * position. The smoother steps only when an outside writer such as AppManager advances timeStamp,
 * and any axis with its flag off passes the raw value through.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static float Map(this float value, float fromLow, float fromHigh, float toLow, float toHigh)
    {
        // Linear remap: Map(0.5, 1, 0, 0.8, 0) = 0.8 + (-0.5)(-0.8)/(-1) = 0.4. Inputs outside the
        // from range extrapolate rather than clamp.
        return toLow + (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow);
        
    }
}

/// <summary>
/// Smooths noisyTransform's local position per axis with OneEuroFilter. Values are computed in
/// Update and written to filteredTransform in LateUpdate, after every Update has run.
/// </summary>
public class FilterTestVector3 : MonoBehaviour
{
    public Transform noisyTransform, filteredTransform;
    /// <summary>
    /// Time in seconds of the latest sample. AppManager gets it by dividing tracker microseconds by
    /// 1000000.
    /// </summary>
    public double timeStamp = -1;
    private double lastTimeStamp = -1;
    private double rate;

    public bool filterOn = true;

    public bool XFilterOn = true;
    public bool YFilterOn = true;
    public bool ZFilterOn = true;

    public double filterMinCutoffX = 0.001f;
    public double filterBetaX = 0.007f;

    public double filterMinCutoffY = 0.001f;
    public double filterBetaY = 0.007f;

    public double filterMinCutoffZ = 0.001f;
    public double filterBetaZ = 0.007f;

    private OneEuroFilter positionFilterX;
    private OneEuroFilter positionFilterY;
    private OneEuroFilter positionFilterZ;

    private float x;
    private float y;
    private float z;

    // Start is called before the first frame update
    void Start()
    {
        positionFilterX = new OneEuroFilter(filterMinCutoffX, filterBetaX);        
        positionFilterY = new OneEuroFilter(filterMinCutoffX, filterBetaY);  
        positionFilterZ = new OneEuroFilter(filterMinCutoffX, filterBetaZ);
    }

    // Update is called once per frame
    void Update()
    {
        if( filterOn )
        {
            // Inspector values are copied into the filters every frame, so they can be tuned at
            // runtime.
            positionFilterX.MinCutoff = filterMinCutoffX;
            positionFilterX.Beta = filterBetaX;

            positionFilterY.MinCutoff = filterMinCutoffY;
            positionFilterY.Beta = filterBetaY;

            positionFilterZ.MinCutoff = filterMinCutoffZ;
            positionFilterZ.Beta = filterBetaZ;


            // Time between samples, passed to each filter. The first sample is measured from -1.
            rate = this.timeStamp - lastTimeStamp;
            // An unchanged timestamp means there is no new tracker data, so the filters aren't
            // stepped and x, y and z keep their last values for LateUpdate.
            if (rate == 0)
                return;

            lastTimeStamp = timeStamp;

            x = ((float)positionFilterX.Filter(noisyTransform.localPosition.x, rate));
            y = ((float)positionFilterY.Filter(noisyTransform.localPosition.y, rate));
            z = ((float)positionFilterZ.Filter(noisyTransform.localPosition.z, rate));

        }

    }

    void LateUpdate()
    {
        if( filterOn )
        {
            filteredTransform.localPosition = new Vector3(
                (XFilterOn) ? x : noisyTransform.localPosition.x,
                (YFilterOn) ? y : noisyTransform.localPosition.y,
                (ZFilterOn) ? z : noisyTransform.localPosition.z);

        }
        else
        {
            filteredTransform.localPosition = noisyTransform.localPosition;
        }

    }

}
