using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 9, the head view, and the rules it rests on: the filter, the shoulder flip, lost samples.</summary>
public class HeadViewTests
{
    static Vector3 Local(string name) => Harness.Object(name).transform.localPosition;

    static Vector3 Euler(string name) => Harness.Object(name).transform.localEulerAngles;

    [Fact]
    public void TrackedHeadMovesHeadAvatarAndCamera_AndSliderTurnsModel()
    {
        Harness.Start();
        Vector3 camera = Local("Main Camera");
        Harness.Run("head 100 300 650 0.3 0.45 0", "slider ModelRotate 90", "frames 60");

        Assert.Equal(new Vector3(0.1f, 0.3f, -0.65f), Local("unfilteredHead"));
        // Smoothed: on its way to the tracked head, not there yet.
        Vector3 filtered = Local("filteredHead");
        Assert.InRange(filtered.x, 0.005f, 0.09f);
        Assert.InRange(filtered.y, 0.221f, 0.29f);
        Assert.True(Local("Main Camera").x > camera.x + 0.002f, "the camera follows the head");
        // Pitch 0.3 rad and yaw 0.45 rad reach the bones as (-yaw, roll, -pitch), 1/1.5 on the head, 1/2.5 on the neck.
        Assert.True(Quaternion.Euler(-0.45f * Mathf.Rad2Deg / 1.5f, 0, -0.3f * Mathf.Rad2Deg / 1.5f) == Harness.Object("HeadBone").transform.localRotation);
        Assert.True(Quaternion.Euler(-0.45f * Mathf.Rad2Deg / 2.5f, 0, -0.3f * Mathf.Rad2Deg / 2.5f) == Harness.Object("NeckBone").transform.localRotation);
        Assert.Equal(90f, Euler("rotaryCameraOrigin").y, 1);
        // The avatar's outline materials are removed.
        Material[] materials = Harness.Object("AvatarMesh").GetComponent<SkinnedMeshRenderer>().materials;
        Assert.NotNull(materials[0]);
        Assert.Null(materials[1]);
        Assert.Null(materials[2]);
    }

    [Theory]
    [InlineData("key ctrl+equals", -2f)]
    [InlineData("key ctrl+minus", 2f)]
    [InlineData("key equals", 0f)]
    public void CtrlKeysTiltTheHead(string key, float tilt)
    {
        Harness.Start();
        Harness.Run(key, key, "frames 60");

        // Two presses; the head bone takes the tilt on z, 1/1.5 of it.
        Assert.Equal(2 * tilt / 1.5f, Mathf.DeltaAngle(0, Euler("HeadBone").z), 2);
    }

    [Fact]
    public void Filter_FirstValuePassesThrough_AndStillSignalStays()
    {
        var filter = new OneEuroFilter(1, 0.5);

        Assert.Equal(3.0, filter.Filter(3, 1 / 60.0));
        for (int i = 0; i < 30; i++)
        {
            Assert.Equal(3.0, filter.Filter(3, 1 / 60.0), 9);
        }
    }

    [Fact]
    public void Filter_FollowsFastSignalMoreCloselyThanSlow()
    {
        // The time a ramp lags behind: lag / speed, after 2 s of samples at 60 Hz.
        double LagSeconds(double speed)
        {
            var filter = new OneEuroFilter(1, 0.5);
            double t = 0, output = 0;
            for (int i = 0; i <= 120; i++, t += 1 / 60.0)
            {
                output = filter.Filter(speed * t, 1 / 60.0);
            }
            return (speed * (t - 1 / 60.0) - output) / speed;
        }

        double slow = LagSeconds(0.1), fast = LagSeconds(10);
        Assert.True(slow > 0 && fast > 0, "a moving signal lags");
        Assert.True(fast < slow / 2, $"fast lag {fast} s, slow lag {slow} s");
    }

    /// <summary>The shoulder turns half a turn past 100 degrees of yaw and back only below 80.</summary>
    [Theory]
    [InlineData(0, 110, true)]
    [InlineData(0, 90, false)]
    [InlineData(110, 90, true)]
    [InlineData(110, 70, false)]
    [InlineData(-110, -90, true)]
    public void ShoulderFlipsWithHysteresis(int firstYaw, int yaw, bool flipped)
    {
        Harness.Start();
        foreach (int degrees in new[] { firstYaw, yaw })
        {
            Harness.Run("head 0 220 600 0 " + (degrees * Mathf.Deg2Rad).ToString(CultureInfo.InvariantCulture) + " 0", "frames 60");
        }

        Assert.Equal(flipped ? 0f : 1f, Math.Abs(Harness.Object("ShoulderBone").transform.localRotation.w), 2);
        // The head keeps what the shoulder does not take, over 1.5.
        Assert.Equal((flipped ? 180 - Math.Abs(yaw) : Math.Abs(yaw)) / 1.5f, Math.Abs(Mathf.DeltaAngle(0, Euler("HeadBone").x)), 1);
    }

    /// <summary>While the tracker is unplugged or the user away the head holds; afterwards it follows again.</summary>
    [Theory]
    [InlineData("unplug", "plug", "Reconnected")]
    [InlineData("presence away", "presence present", null)]
    public void HeadHoldsWhileNoSamples_AndFollowsAgain(string lose, string regain, string log)
    {
        Harness.Start();
        Vector3 before = Local("unfilteredHead");
        Harness.Run(lose, "head 100 300 650 0 0 0", "frames 30");

        Assert.Equal(before, Local("unfilteredHead"));
        Assert.Equal(log != null, EngineLoop.LogLines.Contains("Reconnecting..."));
        Assert.DoesNotContain("Reconnected", EngineLoop.LogLines);

        Harness.Run(regain, "frames 30");
        Assert.Equal(new Vector3(0.1f, 0.3f, -0.65f), Local("unfilteredHead"));
        if (log != null)
        {
            Assert.Contains(log, EngineLoop.LogLines);
        }
    }
}
