using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PEAK_AIO.UI;

/// <summary>
/// Hover feedback for the board's widgets: the target shows baseColor, and hoverColor (when one is
/// set) while the pointer is over it, with a slight scale-up when scale is on.
/// </summary>
internal sealed class AioHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image target;
    public Color baseColor;
    public Color hoverColor;
    public bool scale = true;

    private bool _over;

    public void OnPointerEnter(PointerEventData eventData) { _over = true; Apply(); }
    public void OnPointerExit(PointerEventData eventData) { _over = false; Apply(); }

    public void Apply()
    {
        if (target != null) target.color = _over && hoverColor.a > 0f ? hoverColor : baseColor;
        transform.localScale = _over && scale ? Vector3.one * 1.04f : Vector3.one;
    }
}
