using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the <see cref="popup"/> next to the mouse while it hovers over this model and
/// hides it a short time after the mouse leaves, unless the mouse is over the popup.
/// </summary>
public class TrackerHoverPopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// The popup object, hidden until the mouse hovers over the model.
    /// </summary>
    public RectTransform popup;
    /// <summary>
    /// Offset from the mouse position, in popup canvas units.
    /// </summary>
    [Tooltip("Offset from the mouse position, in popup canvas units.")]
    public Vector2 offset = new Vector2(10f, -10f);
    /// <summary>
    /// Seconds the popup stays open after the mouse leaves, so it can be reached.
    /// </summary>
    [Tooltip("Seconds the popup stays open after the mouse leaves, so it can be reached.")]
    public float hideDelay = 0.3f;
    /// <summary>
    /// Add a box collider fitted to the model's renderers so the whole model reacts
    /// to the mouse. Only for models without their own collider.
    /// </summary>
    [Tooltip("Add a box collider fitted to the model's renderers so the whole model reacts to the mouse.")]
    public bool addBoundsCollider = true;

    private bool pointerOverObject;
    /// <summary>
    /// Negative means no hide is scheduled. Update then starts the countdown instead of hiding at
    /// once.
    /// </summary>
    private float hideTime = -1f;

    private void Awake()
    {
        if (addBoundsCollider && GetComponent<Collider>() == null) AddBoundsCollider();
        if (popup != null) popup.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        pointerOverObject = false;
        if (popup != null) popup.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerOverObject = true;
        hideTime = -1f;
        // The popup is placed only when it opens. Re-entering while it is still open leaves it
        // where it was.
        if (popup != null && !popup.gameObject.activeSelf) ShowAt(eventData.position);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerOverObject = false;
        // Unscaled time keeps the delay working when Time.timeScale is zero.
        hideTime = Time.unscaledTime + hideDelay;
    }

    private void Update()
    {
        if (popup == null || !popup.gameObject.activeSelf || pointerOverObject) return;

        // The mouse drifts off the edge when reaching for the popup, which fires pointer
        // exit even though the popup is right where the user wants it.
        if (IsMouseOverPopup())
        {
            hideTime = -1f;
            return;
        }

        // Leaving the popup cleared the timer, so the full delay starts again from here.
        if (hideTime < 0f)
        {
            hideTime = Time.unscaledTime + hideDelay;
            return;
        }

        if (Time.unscaledTime >= hideTime) popup.gameObject.SetActive(false);
    }

    private void ShowAt(Vector2 screenPosition)
    {
        RectTransform canvasRect = popup.parent as RectTransform;
        Vector2 localPoint;
        // If the conversion fails, the popup opens at its previous position.
        if (canvasRect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect, screenPosition, GetCanvasCamera(), out localPoint))
        {
            popup.localPosition = localPoint + offset;
        }

        popup.gameObject.SetActive(true);
        // Moving it last among its siblings draws it above the other canvas children.
        popup.SetAsLastSibling();
    }

    private bool IsMouseOverPopup()
    {
        return RectTransformUtility.RectangleContainsScreenPoint(popup, Input.mousePosition, GetCanvasCamera());
    }

    private Camera GetCanvasCamera()
    {
        Canvas canvas = popup.GetComponentInParent<Canvas>();
        // Screen Space Overlay canvases need a null camera for the RectTransformUtility calls.
        if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
        return canvas.worldCamera;
    }

    private void AddBoundsCollider()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        // With no renderers no collider is added, so the model gets no pointer events unless it
        // has one of its own.
        if (renderers.Length == 0) return;

        Bounds local = new Bounds();
        bool first = true;
        foreach (Renderer r in renderers)
        {
            Bounds w = r.bounds;
            // All eight corners of each world box are mapped into local space, because rotation
            // makes min and max alone wrong. A rotated model can get a box larger than its mesh.
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? w.min.x : w.max.x,
                                             (i & 2) == 0 ? w.min.y : w.max.y,
                                             (i & 4) == 0 ? w.min.z : w.max.z);
                Vector3 localPoint = transform.InverseTransformPoint(corner);
                if (first) { local = new Bounds(localPoint, Vector3.zero); first = false; }
                else local.Encapsulate(localPoint);
            }
        }

        BoxCollider box = gameObject.AddComponent<BoxCollider>();
        box.center = local.center;
        box.size = local.size;
    }
}
