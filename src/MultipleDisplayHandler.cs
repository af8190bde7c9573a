using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The monitor overview: one HandleMonitorSelection per display, of which one is the active
/// display. Monitors beyond the displays present are hidden.
/// </summary>
public class MultipleDisplayHandler : MonoBehaviour
{
    public HandleMonitorSelection[] monitors;
    public float spaceBetweenMonitors = 0.1f;

    private int shownMonitors;

    /// <summary>
    /// Done in Awake so the monitors know their displays before Main's Start selects one.
    /// </summary>
    void Awake()
    {
        var layout = new List<DisplayInfo>();
        Screen.GetDisplayLayout(layout);

        shownMonitors = Mathf.Min(monitors.Length, Display.displays.Length);
        for (int i = 0; i < monitors.Length; i++)
        {
            monitors[i].gameObject.SetActive(i < shownMonitors);
            if (i < shownMonitors)
            {
                monitors[i].SetTargetDisplay(i, i);
                monitors[i].GetComponent<HandleDisplayID>().SetDisplayID(i < layout.Count ? layout[i].name : "");
            }
        }
        AlignMultiMonitorsGroup();
    }

    /// <summary>
    /// The monitor is assigned and the others are not; the main camera moves to its display, and
    /// its display id is stored on the tracker.
    /// </summary>
    public void SetAsActiveDisplay(GameObject monitor)
    {
        for (int i = 0; i < shownMonitors; i++)
        {
            monitors[i].Assign(monitors[i].gameObject == monitor);
        }

        Camera.main.targetDisplay = monitor.GetComponent<HandleMonitorSelection>().GetTargetDisplay();
        Singleton<StreamEngineDeviceSingleton>.Instance.SetDisplayId(monitor.GetComponent<HandleDisplayID>().GetDisplayID());
    }

    /// <summary>
    /// Only the base of the id counts, so stored options such as the flip do not matter. With no
    /// match nothing changes.
    /// </summary>
    public void SetActiveDisplayByID(string displayID)
    {
        string displayIDBase = StreamEngineDeviceSingleton.GetDisplayIdBase(displayID);
        for (int i = 0; i < shownMonitors; i++)
        {
            if (StreamEngineDeviceSingleton.GetDisplayIdBase(monitors[i].GetComponent<HandleDisplayID>().GetDisplayID()) == displayIDBase)
            {
                SetAsActiveDisplay(monitors[i].gameObject);
                return;
            }
        }
    }

    public void SetActiveDisplayByNo(int displayNo)
    {
        for (int i = 0; i < shownMonitors; i++)
        {
            if (monitors[i].monitorNo == displayNo)
            {
                SetAsActiveDisplay(monitors[i].gameObject);
                return;
            }
        }
    }

    public string GetMainDisplayID()
    {
        return monitors[0].GetComponent<HandleDisplayID>().GetDisplayID();
    }

    /// <summary>
    /// Display 0's size in metres, from its pixels and the screen's dpi.
    /// </summary>
    public Vector2 GetMainDisplayDimension()
    {
        return GetDisplayDimension(0);
    }

    /// <summary>
    /// Each shown monitor is sized to its display and they stand side by side, centred on this
    /// object.
    /// </summary>
    public void AlignMultiMonitorsGroup()
    {
        float totalWidth = spaceBetweenMonitors * (shownMonitors - 1);
        for (int i = 0; i < shownMonitors; i++)
        {
            totalWidth += GetDisplayDimension(i).x;
        }

        // SetScale hangs the display below and to the left of the monitor's origin, so each
        // origin goes at its monitor's top-right corner.
        float right = -totalWidth / 2;
        for (int i = 0; i < shownMonitors; i++)
        {
            Vector2 size = GetDisplayDimension(i);
            right += size.x;
            monitors[i].GetComponent<SetScale>().Set(new Vector3(size.x, size.y, 0.01f));
            monitors[i].transform.localPosition = new Vector3(right, size.y / 2, 0);
            right += spaceBetweenMonitors;
        }
    }

    private Vector2 GetDisplayDimension(int displayNo)
    {
        float pixelsPerMeter = Screen.dpi / 2.54f * 100;
        return new Vector2(Display.displays[displayNo].renderingWidth / pixelsPerMeter, Display.displays[displayNo].renderingHeight / pixelsPerMeter);
    }
}
