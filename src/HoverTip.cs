/*
 * Shows a tooltip after the pointer rests on this UI element for half a second. Entering restarts
 * a timer coroutine that publishes tipToShow and the mouse position through HoverTipManager's
 * static actions, and leaving cancels the timer and hides the tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string tipToShow;
    private float timeToWait = 0.5f;
    private bool entered = false;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("OnPointerEnter");
        StopAllCoroutines();
        StartCoroutine(StartTimer());

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log("OnPointerExit");
        StopAllCoroutines();
        HoverTipManager.OnMouseLoseFocus();
    }

    private void ShowMessage()
    {
        // Invoking the static action needs an enabled HoverTipManager subscribed; with none, it is
        // null.
        HoverTipManager.OnMouseHover(tipToShow, Input.mousePosition);
    }

    IEnumerator StartTimer()
    {
        yield return new WaitForSeconds(timeToWait);
        ShowMessage();
    }
}
