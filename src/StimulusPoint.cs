using UnityEngine;

namespace Tobii
{
    /// <summary>
    /// The stimulus the user looks at during calibration.
    /// </summary>
    public class StimulusPoint : MonoBehaviour
    {
        public float focusRadiusInPixels = 100f;

        /// <summary>
        /// True while the tracker's gaze point is valid and within focusRadiusInPixels of the
        /// stimulus on screen.
        /// </summary>
        public bool HasFocus
        {
            get
            {
                Tobii_GazePoint gazePoint = Singleton<StreamEngineDeviceSingleton>.Instance.GazePoint;
                if (!gazePoint.IsValid)
                {
                    return false;
                }

                Vector3 onScreen = Camera.main.WorldToScreenPoint(transform.position);
                Vector2 offset = gazePoint.ScreenPoint - new Vector2(onScreen.x, onScreen.y);
                return offset.x * offset.x + offset.y * offset.y <= focusRadiusInPixels * focusRadiusInPixels;
            }
        }
    }
}
