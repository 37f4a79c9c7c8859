// Stand-in for Unity's UI packages: UnityEvents, uGUI (UnityEngine.UI), the EventSystems pointer
// interfaces and TextMeshPro. Nothing is laid out or drawn; controls keep their state, and a
// change of value notifies listeners where Unity's does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
    }

    public class RectMask2D : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition = Transition.ColorTint;
        public Navigation navigation = new() { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new();
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform fillRect, handleRect;
        public Direction direction;
        /// <summary>
        /// Setting minValue or maxValue does not reclamp the current value here, while Unity's
        /// Slider reclamps it, and notifies, when a bound changes.
        /// </summary>
        public float minValue, maxValue = 1f;
        private float _value;
        public UnityEvent<float> onValueChanged = new();

        public float value
        {
            get => _value;
            set
            {
                var old = _value;
                SetValueWithoutNotify(value);
                if (_value != old) onValueChanged.Invoke(_value);
            }
        }
        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp(input, minValue, maxValue);
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform handleRect;
        public Direction direction;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform viewport, content;
        public bool horizontal, vertical, inertia;
        public MovementType movementType;
        public float scrollSensitivity;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
    }

    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// All start at 0 here, while Unity's LayoutElement starts them at -1, meaning not set.
        /// </summary>
        public float preferredWidth, preferredHeight, flexibleWidth, flexibleHeight, minWidth, minHeight;
        public bool ignoreLayout;
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding = new(0, 0, 0, 0);
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
        public TextAnchor childAlignment;
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public class TMP_Text : Graphic
    {
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public string text;
        public float fontSize, characterSpacing;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public TextOverflowModes overflowMode;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public TMP_FontAsset fontAsset;
        public float pointSize;
        public Color caretColor, selectionColor;
        public bool customCaretColor;
        public int caretWidth;
        public UnityEvent<string> onValueChanged = new();
        private string _text = "";

        /// <summary>
        /// Nothing here clears isFocused once set, while Unity clears it when the field loses
        /// focus.
        /// </summary>
        public bool isFocused { get; private set; }
        /// <summary>Focuses the field, as a click into it does.</summary>
        public void ActivateInputField() => isFocused = true;

        public string text
        {
            get => _text;
            set
            {
                var old = _text;
                SetTextWithoutNotify(value);
                if (_text != old) onValueChanged.Invoke(_text);
            }
        }
        public void SetTextWithoutNotify(string input) => _text = input ?? "";
    }
}
