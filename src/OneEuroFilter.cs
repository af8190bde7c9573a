using System;

/// <summary>
/// A speed-adaptive low-pass filter (one-euro). The first value passes through. After that, a
/// still signal is smoothed with the cutoff MinCutoff, and the cutoff rises with Beta times the
/// filtered speed, so a fast-moving signal is followed closely.
/// </summary>
public class OneEuroFilter
{
    public double MinCutoff;
    public double Beta;
    /// <summary>
    /// The cutoff, in Hz, of the filter on the speed.
    /// </summary>
    private const double SpeedCutoff = 1.0;

    private bool hasValue;
    private double lastValue;
    private double lastSpeed;

    public OneEuroFilter(double minCutoff, double beta)
    {
        MinCutoff = minCutoff;
        Beta = beta;
    }

    /// <summary>
    /// rate is the time in seconds since the previous sample.
    /// </summary>
    public double Filter(double value, double rate)
    {
        if (!hasValue)
        {
            hasValue = true;
            lastValue = value;
            lastSpeed = 0;
            return value;
        }

        double speed = (value - lastValue) / rate;
        lastSpeed += Alpha(SpeedCutoff, rate) * (speed - lastSpeed);

        double cutoff = MinCutoff + Beta * Math.Abs(lastSpeed);
        lastValue += Alpha(cutoff, rate) * (value - lastValue);
        return lastValue;
    }

    /// <summary>
    /// The smoothing factor of a first-order low-pass with this cutoff over this time step.
    /// </summary>
    private static double Alpha(double cutoff, double rate)
    {
        double tau = 1.0 / (2 * Math.PI * cutoff);
        return 1.0 / (1.0 + tau / rate);
    }
}
