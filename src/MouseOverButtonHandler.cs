/*
 * While the pointer is over this UI element, every CalibrationManager in the scene has stimulus
 * placement turned off; it is turned back on when the pointer leaves. mouseOver fires with false
 * on enter and true on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Tobii;

public class MouseOverButtonHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public UnityEvent<bool> mouseOver;

	CalibrationManager[] calibrationManagers;

    public void OnPointerEnter(PointerEventData eventData)
    {
		// The managers are looked up on every event, so ones loaded after this object are
		// included.
		calibrationManagers = FindObjectsOfType<CalibrationManager>();

		foreach (var calibrationManager in calibrationManagers)
		{
			calibrationManager.EnableStimuliPlacement(false);
		}
        mouseOver.Invoke(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
		calibrationManagers = FindObjectsOfType<CalibrationManager>();

		foreach (var calibrationManager in calibrationManagers)
		{
			calibrationManager.EnableStimuliPlacement(true);
		}
		mouseOver.Invoke(true);
	}
}
