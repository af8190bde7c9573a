/*
 * Represents one selectable monitor in an overview scene. Assign(true) hides its renderers, logo,
 * collider and camera, and Assign(false) shows them. The frame colour signals mouse-over, and a
 * click hands this object to the MultipleDisplayHandler.
 */
using UnityEngine;

public class HandleMonitorSelection : MonoBehaviour
{
    public MeshRenderer displayRenderer, frameRenderer;
    public Transform tobiiLogo;
    public BoxCollider boxCollider;
    public int monitorNo;

    public Camera localCam; //The camera used to render the overview
    //Mouse over highlight color
    public Color mouseOverHighlight;
    public Color baseColor;

    public MultipleDisplayHandler multipleDisplayHandler;

    public void Assign(bool state)
    {
        displayRenderer.enabled = !state;
        frameRenderer.enabled = !state;
        tobiiLogo.gameObject.SetActive(!state);
        boxCollider.enabled = !state;
        localCam.enabled = !state;
        localCam.gameObject.SetActive(!state);
    }

    /// <summary>
    /// displayNo is kept as the monitor number, while unityTargetDisplay, which may differ, goes to
    /// the camera; GetTargetDisplay returns the latter.
    /// </summary>
    public void SetTargetDisplay(int displayNo, int unityTargetDisplay)
    {
        localCam.targetDisplay = unityTargetDisplay;
        monitorNo = displayNo;
    }
    public int GetTargetDisplay()
    {
        return localCam.targetDisplay;
    }

    public void OnMouseOverHighlight(bool state)
    {
        frameRenderer.material.color = state ? mouseOverHighlight : baseColor;
    }

    //When this Gameobject is clicked
    public void OnDisplayClick()
    {
        multipleDisplayHandler.SetAsActiveDisplay(gameObject);
    }
}
