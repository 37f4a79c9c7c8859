/*
 * Tests the plugin's board, a uGUI canvas under the plugin object that a configured key shows and
 * hides, together with the AioUI widgets it is built from and the ascent unlock helpers. Controls
 * are found by object name, and World.Frames runs after presses and outside changes so that the
 * board can react or refresh. The board outlives World.Reset, so Open builds it on the first call
 * of the run and afterwards only reopens it.
 */
using System.Linq;
using PEAK_AIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zorro.Core;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class BoardTests
{
    /// <summary>
    /// Inactive canvases are included, since a closed board is an inactive object; null until the
    /// board is built.
    /// </summary>
    private static Transform Board => Plugin.Instance.GetComponentsInChildren<Canvas>(true).FirstOrDefault()?.transform;
    private static Button Control(string name) => Plugin.Instance.GetComponentsInChildren<Button>(true).First(b => b.name == name);

    private static void Press()
    {
        Input.PressKey(ConfigManager.BoardKey.Value);
        World.Frames(1);
    }

    /// <summary>Opens the board; the first open of the run checks that it waits for the game's fonts.</summary>
    private static Transform Open()
    {
        if (Board == null)
        {
            // With every font asset destroyed the key must not build the board; once a GUIManager
            // exists, one frame builds it.
            foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) Object.DestroyImmediate(font);
            Press();
            Assert.Null(Board);
            World.Make<GUIManager>("GUI");
            World.Frames(1);
        }
        else if (!Board.gameObject.activeSelf) Press();
        Assert.True(Board.gameObject.activeSelf);
        return Board;
    }

    [Fact]
    public void KeyOpensAndClosesTheBoardAndTabsSwitchPages()
    {
        World.Reset();
        var board = Open();
        var visuals = board.GetComponentsInChildren<VerticalLayoutGroup>(true).First(g => g.name == "Page_Visuals").gameObject;
        var ascents = board.GetComponentsInChildren<VerticalLayoutGroup>(true).First(g => g.name == "Page_Ascents").gameObject;
        Control("Ribbon_Ascents").onClick.Invoke();
        Assert.True(ascents.activeSelf && !visuals.activeSelf);
        Control("Ribbon_Visuals").onClick.Invoke();
        Assert.True(visuals.activeSelf && !ascents.activeSelf);
        Press();
        Assert.False(board.gameObject.activeSelf);
        Press();
        Assert.True(board.gameObject.activeSelf);
    }

    [Fact]
    public void FullbrightControlsChangeTheirEntriesAndShowOutsideChanges()
    {
        World.Reset();
        Open();
        Control("Toggle_Fullbright").onClick.Invoke();
        Assert.True(ConfigManager.Fullbright.Value);
        var slider = Board.GetComponentsInChildren<Slider>(true).Single();
        slider.value = 1.5f;
        Assert.Equal(1.5f, Fullbright.Strength.Value);

        // Outside changes show after one frame: the slider follows the new strength and the
        // checkmark image turns off.
        ConfigManager.Fullbright.Value = false;
        Fullbright.Strength.Value = 0.5f;
        World.Frames(1);
        Assert.Equal(0.5f, slider.value);
        Assert.False(Control("Toggle_Fullbright").GetComponentsInChildren<Image>().First(i => i.name == "Check").enabled);
        Fullbright.Strength.Value = 0.85f;
    }

    [Fact]
    public void AscentButtonsRaiseTheStatAndTheLocalMirror()
    {
        World.Reset();
        Open();
        var stats = World.Make<AchievementManager>("Achievements");
        var pass = World.Make<BoardingPass>("BoardingPass");
        World.Make<GUIManager>("GUI").boardingPass = pass;
        Control("Ribbon_Ascents").onClick.Invoke();
        var rows = Board.GetComponentsInChildren<Button>(true).Where(b => b.name == "Row").ToList();
        Assert.Equal(AscentUnlocks.MaxAscentNumber + 1, rows.Count);

        // Selecting row 4 and beating it sets the stat, the local count and the boarding pass to
        // 5, one past the number, so Beaten(4) holds and Beaten(5) does not.
        rows[4].onClick.Invoke();
        Control("Ribbon_Beat selected").onClick.Invoke();
        Assert.True(stats.GetSteamStatInt(STEAMSTATTYPE.AscensionsComplete, out var stat) && stat == 5);
        Assert.Equal(5, Plugin.ascentsUnlocked.Value);
        Assert.Equal(5, pass.ascentShown);
        Assert.True(AscentUnlocks.Beaten(4) && !AscentUnlocks.Beaten(5));
        World.Frames(1);
        Assert.StartsWith("[X]", rows[4].GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.StartsWith("[ ]", rows[5].GetComponentInChildren<TextMeshProUGUI>().text);

        // Beating the custom ascents leaves the Steam stat at 9 while the local count reaches 14,
        // one past the last row, 13, titled Chaos 2.
        Control("Ribbon_Beat custom ascents").onClick.Invoke();
        stats.GetSteamStatInt(STEAMSTATTYPE.AscensionsComplete, out stat);
        Assert.Equal(9, stat);
        Assert.Equal(14, Plugin.ascentsUnlocked.Value);
        Assert.True(AscentUnlocks.Beaten(13));
        World.Frames(1);
        Assert.StartsWith("[X] Chaos 2", rows[13].GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Contains(Board.GetComponentsInChildren<TextMeshProUGUI>(true), t => t.text == "Ascents beaten: 14");

        // Without the game's achievement manager nothing is raised.
        Plugin.ascentsUnlocked.Value = 0;
        World.Reset();
        AscentUnlocks.CompleteBase(3);
        Assert.Equal(0, Plugin.ascentsUnlocked.Value);
    }

    [Fact]
    public void TitleFallsBackWhereAscentDataHasNone()
    {
        // Title n reads entry n + 2 of the ascent data, so 10 gives entry 12, "Ascent 12".
        var ascents = SingletonAsset<AscentData>.Instance.ascents;
        Assert.Equal("Ascent 12", AscentUnlocks.Title(10));
        var (peak, three) = (ascents[2].title, ascents[5].title);
        // With those titles empty, 0 falls back to "Peak" and 3 to "Ascent 3"; 20, past the end of
        // the data, gets "Ascent 20".
        ascents[2].title = ascents[5].title = "";
        Assert.Equal("Peak", AscentUnlocks.Title(0));
        Assert.Equal("Ascent 3", AscentUnlocks.Title(3));
        Assert.Equal("Ascent 20", AscentUnlocks.Title(20));
        (ascents[2].title, ascents[5].title) = (peak, three);
    }

    [Fact]
    public void AioWidgetsFollowTheirRules()
    {
        World.Reset();
        World.Make<GUIManager>("GUI");
        Assert.True(AioTheme.TryInit());
        var ui = new AioUI();
        var parent = AioUI.RT("Test", null);

        bool on = false;
        // Widgets write through the setter at once but read the getter only on Refresh, so the
        // checkmark stays off until Refresh runs.
        var toggle = ui.Toggle(parent, "T", () => on, v => on = v);
        var check = toggle.GetComponentsInChildren<Image>().First(i => i.name == "Check");
        toggle.onClick.Invoke();
        Assert.True(on);
        Assert.False(check.enabled);
        ui.Refresh();
        Assert.True(check.enabled);

        float value = 5f;
        int writes = 0;
        // The getter's 5 is clamped to the 0 to 2 range; Refresh with a getter of 7 must not call
        // the setter, yet the label shows the unclamped 7 to one decimal.
        var slider = ui.Slider(parent, "S", 0f, 2f, () => value, v => { value = v; writes++; });
        Assert.Equal(2f, slider.value);
        value = 7f;
        ui.Refresh();
        Assert.Equal(0, writes);
        Assert.Contains(slider.transform.parent.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text == 7f.ToString("F1"));
        slider.value = 1f;
        Assert.Equal((1f, 1), (value, writes));

        string text = "a";
        var input = ui.Input(parent, "Name", () => text, t => text = t);
        Assert.Equal("a", input.text);
        input.text = "b";
        Assert.Equal("b", text);
        text = "c";
        ui.Refresh();
        Assert.Equal("c", input.text);
        // Refresh leaves a focused field alone, so it keeps "c" though the getter now gives "d".
        input.ActivateInputField();
        text = "d";
        ui.Refresh();
        Assert.Equal("c", input.text);

        var list = ui.List(parent, 100f);
        int clicked = -1;
        // The first function filters rows (odd indices: b and d), the second marks a row (index
        // 3), and a click passes the item's index, 3, not the row position, 1.
        list.Set(new[] { "a", "b", "c", "d" }, i => i % 2 == 1, i => i == 3, i => clicked = i);
        var rows = list.Content.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "b", "d" }, rows.Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
        rows[1].onClick.Invoke();
        Assert.Equal(3, clicked);
        var hover = rows[0].GetComponent<AioHover>();
        // Hover swaps the row image between the row and hover alphas; the marked row is tinted
        // mustard.
        hover.OnPointerEnter(null);
        Assert.Equal(AioTheme.RowHover.a, hover.target.color.a, 4);
        hover.OnPointerExit(null);
        Assert.Equal(AioTheme.Row.a, hover.target.color.a, 4);
        Assert.Equal(AioTheme.Mustard.r, rows[1].GetComponent<Image>().color.r, 4);
    }
}
