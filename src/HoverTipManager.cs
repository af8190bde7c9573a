/*
 * Displays one shared tooltip window. Enabled instances subscribe to the static OnMouseHover and
 * OnMouseLoseFocus actions, so any HoverTip can show or hide the window, and Start hides it at
 * first.
 */
using UnityEngine;
using TMPro;

public class HoverTipManager : MonoBehaviour
{
    public static System.Action<string, Vector2> OnMouseHover;
    public static System.Action OnMouseLoseFocus;

    public Vector2 offSet;

    public TextMeshProUGUI tipText;
    public RectTransform tipWindow;

    private void OnEnable()
    {
        OnMouseHover += ShowTip;
        OnMouseLoseFocus += HideTip;
    }
    private void OnDisable()
    {
        OnMouseHover -= ShowTip;
        OnMouseLoseFocus -= HideTip;
    }

    void Start()
    {
        HideTip();
    }

    private void ShowTip(string tip, Vector2 mousePos)
    {
        tipText.text = tip;

        //to fit a large text in small window with widhtens out small texts and enlarges the text windows with large texts
        tipWindow.sizeDelta = new Vector2(tipText.preferredWidth > 400 ? 400 : tipText.preferredWidth + 10, tipText.preferredHeight+10);


        tipWindow.gameObject.SetActive(true);

        tipWindow.transform.localPosition = new Vector2(mousePos.x + offSet.x, mousePos.y + offSet.y);
    }

    private void HideTip()
    {
        tipText.text = null;
        tipWindow.gameObject.SetActive(false);
    }
}
