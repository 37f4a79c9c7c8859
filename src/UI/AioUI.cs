/*
 * Builds a themed Unity UI widget kit for a board. Static helpers create plain children, images,
 * TMP text, layout boxes, cards, ribbons and scroll wells. Instance methods (Toggle, Slider,
 * Input, List) wrap real Button, Slider, TMP_InputField and ScrollRect components around
 * getter/setter delegates. Toggle, Slider and Input each add a redraw closure to Binds, and
 * Refresh re-runs them so the visuals follow state that changed elsewhere. Listeners on the
 * interactive widgets catch exceptions from user callbacks and log them instead of letting them
 * escape Unity's event dispatch. ListView reuses a pool of row buttons and maps row positions back
 * to item indices.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PEAK_AIO.UI;

/// Themed widget toolkit for the board. Every widget builds themed art plus a real
/// interactive Unity component (Button / Slider / TMP_InputField) and registers
/// `Bind` closures so its visual state can be re-applied after the backing state
/// changes.
internal sealed class AioUI
{
    /// Re-applies every registered widget visual from its backing state.
    public void Refresh()
    {
        // Each bind runs in its own try, so a closure that throws is logged at debug level and the
        // remaining binds still run.
        for (var i = 0; i < Binds.Count; i++)
            try { Binds[i](); }
            catch (Exception e) { Plugin.Logger?.LogDebug($"[PEAK AIO] UI bind: {e.Message}"); }
    }
    /// Plain UI child (RectTransform + layer).
    public static RectTransform RT(string name, Transform parent)
    {
        // Layer 5 is Unity's built-in UI layer.
        var go = new GameObject(name, typeof(RectTransform)) { layer = 5 };
        // With worldPositionStays false the child keeps its local values, so it starts at the
        // parent's origin with unit scale.
        var t = (RectTransform)go.transform; t.SetParent(parent, false);
        return t;
    }
    public static void Stretch(RectTransform rt, float l = 0, float r = 0, float t = 0, float b = 0)
    {
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        // Fills the parent with inset margins: left and bottom are positive offsets, while right
        // and top are negated. For example, Stretch(rt, 12, 12, 4, 4) leaves 12 px at each side
        // and 4 px at top and bottom.
        rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
    }

    /// Image child. --------------------------------------------------------
    public static Image Img(Transform parent, Sprite s, Color c, string name = "Image", Image.Type type = Image.Type.Sliced)
    {
        var img = RT(name, parent).gameObject.AddComponent<Image>();
        // A null sprite forces the Simple type, because sliced and tiled drawing need a sprite;
        // the image then draws as a flat colour quad.
        img.sprite = s; img.type = s != null ? type : Image.Type.Simple; img.color = c;
        // Decorative images do not catch pointer events, so clicks reach the button or slider
        // behind them. Widgets that need hits (handles, knobs) turn this back on.
        img.raycastTarget = false;
        return img;
    }

    /// TMP text child (font + material per pass). ---------------------------
    public static TextMeshProUGUI Text(Transform parent, string s, float size, Color c,
        TextAlignmentOptions align = TextAlignmentOptions.Left, bool outlined = true)
    {
        var t = RT("Text", parent).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = AioTheme.Font;
        // The outlined or plain shared material is chosen per text, so one font serves both looks.
        t.fontSharedMaterial = outlined ? AioTheme.TextOutlined : AioTheme.TextPlain;
        t.text = s; t.fontSize = size; t.color = c; t.alignment = align;
        // Single-line text with ellipsis truncation by default; Label switches this off when asked
        // to wrap.
        t.enableWordWrapping = false; t.overflowMode = TextOverflowModes.Ellipsis;
        t.raycastTarget = false;
        return t;
    }

    /// LayoutElement helper. --------------------------------------------------
    public static LayoutElement LE(Component c, float prefW = -1, float prefH = -1,
        float flexW = -1, float flexH = -1, float minW = -1, float minH = -1)
    {
        // An existing LayoutElement is reused, so repeated calls do not stack components. Every
        // call rewrites all six values, and -1 means unset to Unity layout, so LE(x, prefH: 40)
        // also clears any earlier width settings.
        var le = c.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
        le.preferredWidth = prefW; le.preferredHeight = prefH;
        le.flexibleWidth = flexW; le.flexibleHeight = flexH;
        le.minWidth = minW; le.minHeight = minH;
        return le;
    }

    /// Vertical / Horizontal layouts. ------------------------------------------
    public static RectTransform VBox(Transform parent, float spacing = 6f, int pad = 0, string name = "VBox")
    {
        var rt = RT(name, parent);
        var g = rt.gameObject.AddComponent<VerticalLayoutGroup>();
        g.spacing = spacing;
        g.padding = new RectOffset(pad, pad, pad, pad);
        g.childControlWidth = true; g.childControlHeight = true;
        // Children are stretched to the box width, while each child's height comes from its
        // preferred height.
        g.childForceExpandWidth = true; g.childForceExpandHeight = false;
        return rt;
    }
    public static RectTransform HBox(Transform parent, float spacing = 8f, int pad = 0, string name = "HBox")
    {
        var rt = RT(name, parent);
        var g = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
        g.spacing = spacing;
        g.padding = new RectOffset(pad, pad, pad, pad);
        g.childControlWidth = true; g.childControlHeight = true;
        // Nothing is force-expanded, so only children with a flexible width take the leftover
        // space; the header title (flexW 1) is an example.
        g.childForceExpandWidth = false; g.childForceExpandHeight = false;
        g.childAlignment = TextAnchor.MiddleLeft;
        return rt;
    }

    /// Themed rounded card with a faint inner outline and an optional header. --
    public static RectTransform Card(Transform parent, string title = null)
    {
        // A card is a VBox with 16 px padding and its background image on the same object.
        var root = VBox(parent, 6f, 16, "Card");
        var bg = root.gameObject.AddComponent<Image>();
        bg.sprite = AioTheme.Round; bg.type = Image.Type.Sliced;
        bg.color = AioTheme.Card; bg.raycastTarget = false;

        var outline = Img(root, AioTheme.RoundOutline, new Color(1f, 0.95f, 0.85f, 0.12f), "Outline");
        // ignoreLayout keeps the outline out of the vertical stacking, so Stretch can lay it over
        // the whole card.
        LE(outline).ignoreLayout = true;
        Stretch(outline.rectTransform);

        // Only a null title skips the header; an empty string still builds an empty header row.
        if (title != null) Header(root, title);
        return root;
    }
    public static TextMeshProUGUI Header(Transform parent, string title)
    {
        var row = HBox(parent, 10f, 0, "Header");
        LE(row, prefH: 40);
        // Orange marker chip + cream title.
        var mark = Img(row, AioTheme.RoundSmall, AioTheme.Orange, "Mark");
        // The marker is 8 px wide and 26 px tall, inside a 40 px row.
        LE(mark, 8, 26);
        // Invariant upper-casing keeps titles the same regardless of the current culture.
        var t = Text(row, title.ToUpperInvariant(), 26f, AioTheme.Cream);
        t.characterSpacing = 3f;
        LE(t, prefH: 40, flexW: 1f);
        return t;
    }
    public static TextMeshProUGUI Label(Transform parent, string s, float size = 20f, Color? c = null, bool wrap = false)
    {
        var t = Text(parent, s, size, c ?? AioTheme.CreamDim);
        if (wrap) { t.enableWordWrapping = true; t.overflowMode = TextOverflowModes.Overflow; }
        // A single-line label row is ceil(size × 1.7) tall, so 20 gives 34. A wrapped label leaves
        // the preferred height at -1 so the text's own height is used.
        LE(t, prefH: wrap ? -1 : Mathf.Ceil(size * 1.7f), flexW: 1f);
        return t;
    }
    public static void Space(Transform parent, float h) => LE(RT("Space", parent), prefH: h);

    /// Ribbon button with stitched edges. --------------------------------------
    public static Button Ribbon(Transform parent, string label, Color color, Action onClick,
        float height = 46f, float width = -1f, float fontSize = 22f)
    {
        var root = RT("Ribbon_" + label, parent);
        var img = root.gameObject.AddComponent<Image>();
        img.sprite = AioTheme.Ribbon; img.type = Image.Type.Sliced;
        img.color = color;
        // With no width given (-1), the ribbon gets flexible width 1 and fills the row. With an
        // explicit width it is fixed at that width. minH stops the layout from squashing the
        // height.
        LE(root, width, height, width < 0 ? 1 : -1, minH: height);

        // Stitched border: two thin dashed lines along top & bottom edges.
        AddStitch(root, color, height);

        var t = Text(root, label.ToUpperInvariant(), fontSize, AioTheme.Cream,
            TextAlignmentOptions.Center, false);
        t.characterSpacing = 3f;
        // The label is inset 18 px at each side and lifted 2 px from the bottom.
        Stretch(t.rectTransform, 18, 18, 0, 2);

        var btn = root.gameObject.AddComponent<Button>();
        // Transition None leaves all colour feedback to AioHover.
        btn.transition = Selectable.Transition.None;
        btn.targetGraphic = img;
        // Navigation None keeps keyboard and gamepad navigation from moving selection between
        // board widgets.
        var nav = btn.navigation; nav.mode = Navigation.Mode.None; btn.navigation = nav;
        // With a null onClick the button gets no listener and clicking does nothing.
        if (onClick != null) btn.onClick.AddListener(() => { try { onClick(); } catch (Exception e) { Plugin.Logger?.LogError(e); } });
        var hover = root.gameObject.AddComponent<AioHover>();
        hover.target = img; hover.baseColor = color;
        return btn;
    }
    private static void AddStitch(RectTransform rt, Color color, float height)
    {
        var stitchColor = AioTheme.Lighter(color, 0.45f);
        stitchColor.a = 0.85f;
        // The inset from each edge is at least 5 px and otherwise 14% of the height; at the
        // default 46 that is 6.44 px.
        var inset = Mathf.Max(5f, height * 0.14f);
        for (var k = 0; k < 2; k++)
        {
            // Tiled dash sprite: one line near the top edge, one near the bottom.
            var s = Img(rt, AioTheme.Dash, stitchColor, "Stitch", Image.Type.Tiled);
            LE(s).ignoreLayout = true;
            var rtS = s.rectTransform;
            rtS.anchorMin = new Vector2(0, k == 0 ? 1 : 0);
            rtS.anchorMax = new Vector2(1, k == 0 ? 1 : 0);
            rtS.pivot = new Vector2(0.5f, 0.5f);
            // The negative width shrinks each line by 0.62 × height in total (about 28.5 px at 46,
            // roughly 14 px at each end), and each line is 3 px thick.
            rtS.sizeDelta = new Vector2(-height * 0.62f, 3f);
            // k = 0 is anchored to the top edge and moved down by the inset; k = 1 is anchored to
            // the bottom edge and moved up.
            rtS.anchoredPosition = new Vector2(0, k == 0 ? -inset : inset);
        }
    }

    /// Toggle row: checkbox with mark, label right of it.
    /// (The mark is redrawn by the bind.)
    public Button Toggle(Transform parent, string label, Func<bool> get, Action<bool> set, float size = 20f)
    {
        // Same row-height rule as Label, so toggles and labels line up: size 20 gives a 34 px row.
        var rowH = Mathf.Ceil(size * 1.7f);
        var row = HBox(parent, 12f, 0, "Toggle_" + label);
        LE(row, prefH: rowH);

        // Whole row is the click target (generous hit area).
        var bg = row.gameObject.AddComponent<Image>();
        bg.sprite = AioTheme.RoundSmall; bg.type = Image.Type.Sliced;
        // Not created through Img, so raycastTarget stays on; the fully transparent image still
        // catches clicks across the whole row.
        bg.color = new Color(1f, 1f, 1f, 0f); // invisible hit area; hover lights RowHover

        var boxRt = RT("Box", row);
        // The box is a square of size + 8, which is 28 px at the default size 20.
        LE(boxRt, size + 8, size + 8, minW: size + 8, minH: size + 8);
        var fill = Img(boxRt, AioTheme.RoundSmall, AioTheme.Track, "Fill");
        Stretch(fill.rectTransform);
        Stretch(Img(boxRt, AioTheme.BoxOutline, AioTheme.Cream, "Outline").rectTransform);
        var check = Img(boxRt, AioTheme.Check, AioTheme.Cream, "Check", Image.Type.Simple);
        Stretch(check.rectTransform, 3, 3, 3, 3);

        var t = Text(row, label, size, AioTheme.Cream, TextAlignmentOptions.Left);
        LE(t, prefH: rowH, flexW: 1f);

        var btn = row.gameObject.AddComponent<Button>();
        btn.transition = Selectable.Transition.None;
        btn.targetGraphic = bg;
        var nav = btn.navigation; nav.mode = Navigation.Mode.None; btn.navigation = nav;
        // The click reads the current value and writes its negation. The listener does not call
        // Draw, so the box shows the new state on the next Refresh.
        btn.onClick.AddListener(() => { try { set(!get()); } catch (Exception e) { Plugin.Logger?.LogError(e); } });

        var hover = row.gameObject.AddComponent<AioHover>();
        hover.target = bg; hover.baseColor = new Color(1f, 1f, 1f, 0f);
        hover.hoverColor = AioTheme.RowHover; hover.scale = false;

        void Draw()
        {
            var on = get();
            // Disabling the Image hides the check mark without removing the object.
            check.enabled = on;                      // mark only when on
            fill.color = on ? AioTheme.Orange : AioTheme.Track;
            t.color = on ? AioTheme.Cream : AioTheme.CreamDim;
        }
        // Draw runs once for the initial look and is then registered, so Refresh repaints it from
        // get().
        Draw();
        Binds.Add(Draw);
        return btn;
    }

    /// Slider: rounded track, orange fill + round handle, live value readout.
    /// Built on Unity's Slider behaviour.
    public Slider Slider(Transform parent, string label, float min, float max,
        Func<float> get, Action<float> set, string fmt = "F1", string suffix = "")
    {
        var col = VBox(parent, 2f, 0, "Slider_" + label);

        var head = HBox(col, 8f, 0, "HBox");
        LE(head, prefH: 34);
        LE(Text(head, label, 20f, AioTheme.Cream), prefH: 34, flexW: 1f);
        var valT = Text(head, "", 20f, AioTheme.Mustard, TextAlignmentOptions.Right);
        LE(valT, prefW: 120, prefH: 34);

        var area = RT("Slider", col); // body carrying the Slider component
        LE(area, prefH: 26);

        // Track
        var track = Img(area, AioTheme.RoundSmall, AioTheme.Track, "Track");
        // Insetting 7 px top and bottom of the 26 px area leaves a 12 px track.
        Stretch(track.rectTransform, 0, 0, 7, 7);
        // Fill rect (inset to match track), below the handle
        var fillArea = RT("FillArea", area);
        Stretch(fillArea, 0, 0, 7, 7);
        var fill = Img(fillArea, AioTheme.RoundSmall, AioTheme.Orange, "Fill");
        // A zero sizeDelta makes the fill span exactly the anchor range that the Slider sets from
        // its value.
        fill.rectTransform.sizeDelta = Vector2.zero;

        // Slider component (behaviour only — visuals are ours). The handle is
        // a visible circle with an orange dot.
        var handleArea = RT("HandleArea", area);
        // An 11 px side inset keeps the centre of the 24 px handle that far in from each end of
        // the track.
        Stretch(handleArea, 11, 11, 0, 0);
        var handle = Img(handleArea, AioTheme.Circle, AioTheme.Cream, "Handle", Image.Type.Simple);
        // The height is 0 because the Slider anchors the handle to the full height of its area,
        // making it 24 × 26.
        handle.rectTransform.sizeDelta = new Vector2(24f, 0f);
        handle.raycastTarget = true;
        var dot = Img(handle.rectTransform, AioTheme.Circle, AioTheme.Orange, "Dot", Image.Type.Simple);
        Stretch(dot.rectTransform, 7, 7, 7, 7);

        // Background raycast-catcher for slider drag (the slider needs a graphic
        // on its object to receive pointer events).
        var hit = area.gameObject.AddComponent<Image>();
        // A fully transparent colour still takes part in raycasts, which is what lets drags on the
        // area reach the Slider.
        hit.color = new Color(0, 0, 0, 0);
        var s = area.gameObject.AddComponent<Slider>();
        s.fillRect = fill.rectTransform;
        s.handleRect = handle.rectTransform;
        s.targetGraphic = handle; s.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
        s.minValue = min; s.maxValue = max;
        s.transition = Selectable.Transition.None;
        var nav = s.navigation; nav.mode = Navigation.Mode.None; s.navigation = nav;
        // The initial value is clamped into [min, max] and set without notify, so building the
        // widget never calls set.
        s.SetValueWithoutNotify(Mathf.Clamp(get(), min, max));
        // The Slider keeps its value within min..max, so set receives in-range values on every
        // drag step.
        s.onValueChanged.AddListener(v => { try { set(v); } catch (Exception e) { Plugin.Logger?.LogError(e); } });

        void Sync()
        {
            var v = get();
            // The Slider is only rewritten when the clamped backing value differs, so an unchanged
            // value leaves the control alone.
            if (!Mathf.Approximately(s.value, Mathf.Clamp(v, min, max)))
                s.SetValueWithoutNotify(Mathf.Clamp(v, min, max));
            // The readout shows the unclamped value: with get() returning 150 and max 100, the
            // handle sits at 100 but the text reads "150.0" under the default fmt "F1".
            valT.text = v.ToString(fmt) + suffix;
        }
        Sync();
        Binds.Add(Sync);
        return s;
    }

    /// Themed free-text field.
    public TMP_InputField Input(Transform parent, string placeholder, Func<string> get, Action<string> set,
        float width = -1f, float height = 38f)
    {
        var root = RT("Input", parent);
        root.gameObject.SetActive(false); // inactive until configured
        LE(root, width, height, width < 0 ? 1 : -1, minH: height);
        var bg = root.gameObject.AddComponent<Image>();
        bg.sprite = AioTheme.RoundSmall; bg.type = Image.Type.Sliced;
        bg.color = AioTheme.Cream;

        var area = RT("TextArea", root);
        Stretch(area, 12, 12, 4, 4);
        // The viewport clips the text to the field.
        area.gameObject.AddComponent<RectMask2D>();
        // The placeholder uses Ink at 45% alpha; both texts are half the field height, so 19 pt at
        // the default 38 px.
        var ph = Text(area, placeholder, height * 0.5f, new Color(AioTheme.Ink.r, AioTheme.Ink.g, AioTheme.Ink.b, 0.45f),
            TextAlignmentOptions.Left, false);
        Stretch(ph.rectTransform);
        var txt = Text(area, "", height * 0.5f, AioTheme.Ink, TextAlignmentOptions.Left, false);
        Stretch(txt.rectTransform);
        // Overflow lets long input run past the area, where the RectMask2D clips it.
        txt.overflowMode = TextOverflowModes.Overflow;

        var inp = root.gameObject.AddComponent<TMP_InputField>();
        inp.textViewport = area; inp.textComponent = txt; inp.placeholder = ph;
        inp.fontAsset = AioTheme.Font;
        inp.pointSize = height * 0.5f;
        inp.caretColor = AioTheme.Ink; inp.customCaretColor = true; inp.caretWidth = 2;
        inp.selectionColor = new Color(AioTheme.Orange.r, AioTheme.Orange.g, AioTheme.Orange.b, 0.45f);
        inp.transition = Selectable.Transition.None;
        var nav = inp.navigation; nav.mode = Navigation.Mode.None; inp.navigation = nav;
        // A null from get() shows as an empty field.
        inp.text = get() ?? "";
        // onValueChanged fires on every edit, so set sees each intermediate string, not just the
        // final one.
        inp.onValueChanged.AddListener(v => { try { set(v); } catch (Exception e) { Plugin.Logger?.LogError(e); } });
        root.gameObject.SetActive(true);

        Binds.Add(() =>
        {
            // While the field has focus, Refresh leaves the text alone so it does not overwrite
            // what is being typed. SetTextWithoutNotify avoids echoing the value back through set.
            if (!inp.isFocused)
            {
                var v = get() ?? "";
                if (inp.text != v) inp.SetTextWithoutNotify(v);
            }
        });
        return inp;
    }

    /// Themed scroll list: rounded dark well + thin scrollbar. Returns the
    /// content transform to spawn rows into.
    public static RectTransform Scroll(Transform parent, float height, out ScrollRect sr, string name = "Scroll")
    {
        var scroll = RT(name, parent);
        if (height > 0)
            LE(scroll, prefH: height, minH: height); // vertical board item: fixed height
        else
            LE(scroll, flexW: 1f, flexH: 1f); // full-screen: fill whatever the page gives you
        var well = scroll.gameObject.AddComponent<Image>();
        well.sprite = AioTheme.Round; well.type = Image.Type.Sliced;
        // Full-screen scrolls (height ≤ 0) get a fully transparent well; fixed-height ones get a
        // 28% black tint.
        well.color = new Color(0f, 0f, 0f, height > 0 ? 0.28f : 0f);

        var vp = RT("Viewport", scroll);
        // The 16 px right inset leaves room for the 8 px scrollbar placed 4 px from the right
        // edge.
        Stretch(vp, 6, 16, 6, 6);
        vp.gameObject.AddComponent<RectMask2D>();
        // A transparent image on the viewport lets wheel and drag events over empty space reach
        // the ScrollRect.
        vp.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);

        var content = VBox(vp, 4f, 0, "Content");
        content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
        content.pivot = new Vector2(0.5f, 1);
        // Content is anchored and pivoted at the top with zero size, so it grows downward from the
        // top edge as rows are added.
        content.sizeDelta = Vector2.zero;

        // Content grows to the preferred height of its rows.
        var fitter = content.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Themed vertical scrollbar (thin rounded dark track / dim cream knob).
        var sbRt = RT("Scrollbar", scroll);
        sbRt.anchorMin = new Vector2(1, 0); sbRt.anchorMax = new Vector2(1, 1); sbRt.pivot = new Vector2(1, 0.5f);
        // The bar is 8 px wide, 12 px shorter than the scroll (6 px at each end), and 4 px in from
        // the right.
        sbRt.sizeDelta = new Vector2(8, -12); sbRt.anchoredPosition = new Vector2(-4, 0);
        var track = sbRt.gameObject.AddComponent<Image>();
        track.sprite = AioTheme.RoundSmall; track.type = Image.Type.Sliced;
        track.color = new Color(0f, 0f, 0f, 0.35f);
        var slideArea = RT("Slide", sbRt);
        Stretch(slideArea);
        var handle = Img(slideArea, AioTheme.RoundSmall, AioTheme.CreamDim, "Knob");
        handle.raycastTarget = true;
        // A zero sizeDelta lets the Scrollbar's anchors alone decide the knob's size and position.
        handle.rectTransform.sizeDelta = Vector2.zero;
        var sbar = sbRt.gameObject.AddComponent<Scrollbar>();
        sbar.handleRect = handle.rectTransform; sbar.targetGraphic = handle;
        sbar.direction = Scrollbar.Direction.BottomToTop;
        sbar.transition = Selectable.Transition.None;
        var navB = sbar.navigation; navB.mode = Navigation.Mode.None; sbar.navigation = navB;

        sr = scroll.gameObject.AddComponent<ScrollRect>();
        sr.viewport = vp;
        sr.content = content;
        sr.horizontal = false; sr.vertical = true;
        sr.movementType = ScrollRect.MovementType.Clamped;
        // Each mouse-wheel step moves the content by 32 units.
        sr.scrollSensitivity = 32f;
        sr.inertia = false; // discrete scrolling, no decaying coast
        sr.verticalScrollbar = sbar;
        // AutoHide hides the bar while the content fits inside the viewport.
        sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        return content;
    }

    /// Visual refreshers re-run by Refresh.
    public readonly List<Action> Binds = new();

    /// One reusable list widget: a themed scroll panel of rows, reused and
    /// relabelled on each Set. Row objects are created on demand and hidden
    /// when not needed.
    public sealed class ListView
    {
        /// <summary>
        /// Parent for newly created rows; List() sets it, and it must be set before the first Set
        /// call.
        /// </summary>
        public RectTransform Content;
        /// <summary>
        /// The row pool only grows; surplus rows are hidden, never destroyed.
        /// </summary>
        private readonly List<(Button btn, Image bg, TextMeshProUGUI t)> _rows = new();
        /// <summary>
        /// Maps a shown row position to its index in the latest labels list.
        /// </summary>
        private int[] _map = System.Array.Empty<int>();
        private Action<int> _onClick;

        /// Shows the rows whose item index passes `visible`, marks `selected`, and
        /// rebuilds the click mapping (row r -> item index for `onClick`).
        public void Set(IList<string> labels, Func<int, bool> visible, Func<int, bool> selected, Action<int> onClick)
        {
            // The click handler is replaced on each Set, and existing rows pick up the new one
            // because they call through _onClick.
            _onClick = onClick;
            var map = new List<int>();
            // A null visible shows every item. For example, with 5 labels where only 1 and 3 pass,
            // _map is [1, 3], so row 0 shows labels[1] and row 1 shows labels[3].
            for (var i = 0; i < labels.Count; i++)
                if (visible == null || visible(i)) map.Add(i);
            _map = map.ToArray();
            while (_rows.Count < _map.Length) _rows.Add(NewRow(_rows.Count));
            for (var r = 0; r < _rows.Count; r++)
            {
                var used = r < _map.Length;
                // SetActive is only called when the state actually changes; unused rows are
                // hidden.
                if (_rows[r].btn.gameObject.activeSelf != used) _rows[r].btn.gameObject.SetActive(used);
                if (!used) continue;
                var i = _map[r];
                _rows[r].t.text = labels[i];
                var sel = selected != null && selected(i);
                var hv = _rows[r].btn.GetComponent<AioHover>();
                hv.baseColor = sel ? AioTheme.Mustard : AioTheme.Row;
                hv.hoverColor = sel ? AioTheme.Lighter(AioTheme.Mustard, 0.15f) : AioTheme.RowHover;
                // Apply pushes the new base colour at once, so a reused row does not keep its
                // previous selection look.
                hv.Apply();
                _rows[r].t.color = sel ? AioTheme.Cream : AioTheme.CreamDim;
            }
        }
        private (Button btn, Image bg, TextMeshProUGUI t) NewRow(int r)
        {
            var rt = RT("Row", Content);
            LE(rt, prefH: 34);
            var bg = rt.gameObject.AddComponent<Image>();
            bg.sprite = AioTheme.RoundSmall; bg.type = Image.Type.Sliced;
            bg.color = AioTheme.Row;
            var t = Text(rt, "", 19f, AioTheme.CreamDim, TextAlignmentOptions.Left);
            Stretch(t.rectTransform, 12, 8, 0, 0);
            var btn = rt.gameObject.AddComponent<Button>();
            btn.transition = Selectable.Transition.None;
            btn.targetGraphic = bg;
            var nav = btn.navigation; nav.mode = Navigation.Mode.None; btn.navigation = nav;
            // The row position is captured, not the item index; the item is looked up through _map
            // at click time, so it follows the latest Set.
            var row = r; // capture per-row
            btn.onClick.AddListener(() =>
            {
                // Guards against a row beyond the current mapping.
                if (row >= _map.Length) return;
                try { _onClick?.Invoke(_map[row]); } catch (Exception e) { Plugin.Logger?.LogError(e); }
            });
            var hover = rt.gameObject.AddComponent<AioHover>();
            hover.target = bg; hover.baseColor = AioTheme.Row; hover.hoverColor = AioTheme.RowHover;
            hover.scale = false;
            return (btn, bg, t);
        }
    }

    /// A scrolling themed list for board pages.
    public ListView List(Transform parent, float height)
    {
        // The ScrollRect is discarded; a height of 0 or less makes the list fill the page.
        var content = Scroll(parent, height, out _);
        // Gives the row column 2 px padding instead of Scroll's default 0.
        content.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(2, 2, 2, 2);
        return new ListView { Content = content };
    }
}
