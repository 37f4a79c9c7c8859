/*
 * A keyboard-toggled overlay with two pages, Visuals and Ascents. Update flips the open flag on
 * each press of the configured key, builds the canvas once on the first open frame for which
 * AioTheme.TryInit succeeds, and afterwards only shows or hides that canvas rather than rebuilding
 * it. Build makes one tab and one page body per PageNames entry, and the page builders then fill
 * _pages by fixed index, so those lists must stay in the same order. The controls read and write
 * their values through getter and setter delegates, so the board holds no copy of the settings it
 * edits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PEAK_AIO.UI;

/// <summary>
/// The board: opened and closed with ConfigManager.BoardKey. It is built with AioUI on the first
/// open once the game's fonts are loaded, and while open every control is refreshed each frame.
/// </summary>
internal sealed class AioBoard : MonoBehaviour
{
    private static readonly string[] PageNames = { "Visuals", "Ascents" };

    private readonly AioUI _ui = new();
    private readonly List<GameObject> _pages = new();
    private GameObject _canvas;
    private AioUI.ListView _ascentList;
    private bool _open;
    private int _selected;

    private void Update()
    {
        // A press before the theme is ready still sets _open, so the build is retried on every
        // later frame and the board appears without a second press.
        if (Input.GetKeyDown(ConfigManager.BoardKey.Value)) _open = !_open;
        // The first open waits until the theme finds the game's fonts.
        if (_open && _canvas == null && AioTheme.TryInit()) Build();
        // Until Build has run there is nothing to show, hide or refresh.
        if (_canvas == null) return;
        // SetActive is called only when the canvas's state differs from _open.
        if (_canvas.activeSelf != _open) _canvas.SetActive(_open);
        if (_open) _ui.Refresh();
    }

    private void Build()
    {
        // Layer 5 is Unity's built-in UI layer.
        _canvas = new GameObject("PEAKAIO_Board", typeof(RectTransform)) { layer = 5 };
        _canvas.transform.SetParent(transform, false);
        var canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Overlay canvases with a lower sortingOrder are drawn beneath this one.
        canvas.sortingOrder = 500;
        // Without a GraphicRaycaster, the canvas's controls get no pointer events.
        _canvas.AddComponent<GraphicRaycaster>();

        var panel = AioUI.Img(_canvas.transform, AioTheme.Round, AioTheme.Panel, "Panel");
        // The panel itself is then hit by UI raycasts, so clicks on its empty space do not reach
        // UI behind it.
        panel.raycastTarget = true;
        AioUI.Stretch(panel.rectTransform, 80, 80, 60, 60);
        var root = AioUI.VBox(panel.rectTransform, 12f, 24, "Root");
        AioUI.Stretch(root);

        var tabs = AioUI.HBox(root, 10f, 0, "Tabs");
        for (var i = 0; i < PageNames.Length; i++)
        {
            // The index is copied so that each tab's lambda captures its own page number;
            // capturing i directly would give every tab the value PageNames.Length once the loop
            // ends.
            var page = i;
            // The modulo wraps the colour index if there are more pages than tab colours.
            AioUI.Ribbon(tabs, PageNames[i], AioTheme.TabColors[i % AioTheme.TabColors.Length], () => ShowPage(page));
            var body = AioUI.VBox(root, 10f, 0, "Page_" + PageNames[i]);
            AioUI.LE(body, flexH: 1f);
            _pages.Add(body.gameObject);
        }
        // Index 0 is Visuals and index 1 is Ascents, matching PageNames; reordering PageNames
        // alone would fill the wrong pages.
        BuildVisuals(_pages[0].transform);
        BuildAscents(_pages[1].transform);
        // This leaves only the first page active.
        ShowPage(0);
    }

    private void ShowPage(int page)
    {
        // An index outside the range hides every page.
        for (var i = 0; i < _pages.Count; i++) _pages[i].SetActive(i == page);
    }

    private void BuildVisuals(Transform page)
    {
        var card = AioUI.Card(page, "Fullbright");
        _ui.Toggle(card, "Fullbright", () => ConfigManager.Fullbright.Value, v => ConfigManager.Fullbright.Value = v);
        _ui.Slider(card, "Strength", 0.3f, 2f, () => Fullbright.Strength.Value, v => Fullbright.Strength.Value = v, "F2", "x");
        _ui.Toggle(card, "Remove fog", () => Fullbright.NoFog.Value, v => Fullbright.NoFog.Value = v);
        _ui.Toggle(card, "Remove shadows", () => Fullbright.NoShadows.Value, v => Fullbright.NoShadows.Value = v);
    }

    private void BuildAscents(Transform page)
    {
        var card = AioUI.Card(page, "Ascents");
        _ascentList = _ui.List(card, 320f);
        // ShowAscents is registered in _ui.Binds instead of being called here, so the list is
        // filled from AscentUnlocks through the binds rather than once at build time.
        _ui.Binds.Add(ShowAscents);
        // _selected is read when the button is pressed, so the button beats whichever row is
        // selected at that moment, starting from row 0.
        AioUI.Ribbon(card, "Beat selected", AioTheme.Green, () => AscentUnlocks.CompleteBase(_selected));
        AioUI.Ribbon(card, "Beat custom ascents", AioTheme.Purple, AscentUnlocks.CompleteMore);
        var progress = AioUI.Label(card, "");
        // The label is created empty, and only this bind gives it text.
        _ui.Binds.Add(() => progress.text = "Ascents beaten: " + AscentUnlocks.Progress);
        _ui.Toggle(card, "Keep revive statues (Ascent 13)", () => Plugin.ascent13Disabler.Value, v => Plugin.ascent13Disabler.Value = v);
    }

    private void ShowAscents()
    {
        var labels = new List<string>();
        // The bound is inclusive: if MaxAscentNumber were 8, the list would show nine rows,
        // ascents 0 to 8.
        for (var i = 0; i <= AscentUnlocks.MaxAscentNumber; i++)
            labels.Add((AscentUnlocks.Beaten(i) ? "[X] " : "[ ] ") + AscentUnlocks.Title(i));
        // Row indices double as ascent numbers, so clicking row 3 sets _selected to 3, and "Beat
        // selected" then passes 3 to CompleteBase.
        _ascentList.Set(labels, null, i => i == _selected, i => _selected = i);
    }
}
