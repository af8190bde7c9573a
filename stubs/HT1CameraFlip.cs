// Stand-in for the flip camera's control library: the simulated camera of Stubs.Hardware.Current
// (flipCamera: present, roll). Roll 1 is flipped, 2 is not.
using Stubs;

public static class HT1CameraFlip
{
    public static bool IsPresent()
    {
        return Hardware.Current.flipCamera.present;
    }

    /// <summary>False, leaving the roll as it was, with no camera or a roll other than 1 or 2.</summary>
    public static bool SetRoll(int roll)
    {
        FlipCameraSpec camera = Hardware.Current.flipCamera;
        if (!camera.present || (roll != 1 && roll != 2))
        {
            return false;
        }
        camera.roll = roll;
        return true;
    }

    public static bool TryGetRoll(out int roll)
    {
        FlipCameraSpec camera = Hardware.Current.flipCamera;
        roll = camera.present ? camera.roll : 0;
        return camera.present;
    }
}
