using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on the invalid-licence canvas and shows the licence error on it.
/// </summary>
public class InvalidLicenseWarningCanvasHandler : MonoBehaviour
{
    public Text errorText;

    public void UpdateErrorText(string text)
    {
        errorText.text = text;
    }
}
