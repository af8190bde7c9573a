/*
 * Stores a display ID string set from outside and returns it on request; the ID starts empty and
 * Start does nothing.
 */
using UnityEngine;
using TMPro;


public class HandleDisplayID : MonoBehaviour
{
    string _displayID = "";

    void Start()
    {
        
    }

    public void SetDisplayID(string displayID)
    {
        _displayID = displayID;
    }

    public string GetDisplayID()
    {
        return _displayID;
    }

}
