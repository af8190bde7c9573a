/*
 * Passes each of five pointer callbacks on to a matching UnityEvent, so builders can wire handlers
 * with AddListener. Commands' click, enter, exit and drag commands reach these methods.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// What a scene's EventTrigger does: forwards the pointer events on this object to the handlers
/// wired to it.
/// </summary>
public class PointerEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IDragHandler
{
    /// <summary>
    /// The events are created at field initialisation, so AddListener works right after
    /// AddComponent; invoking one with no listeners does nothing.
    /// </summary>
    public UnityEvent<BaseEventData> onEnter = new UnityEvent<BaseEventData>();
    public UnityEvent<BaseEventData> onExit = new UnityEvent<BaseEventData>();
    public UnityEvent<BaseEventData> onClick = new UnityEvent<BaseEventData>();
    public UnityEvent<BaseEventData> onDown = new UnityEvent<BaseEventData>();
    public UnityEvent<BaseEventData> onDrag = new UnityEvent<BaseEventData>();

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExit.Invoke(eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onDown.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        onDrag.Invoke(eventData);
    }
}
