/*
 * Builds a shared UI look on demand: TryInit picks a loaded TMP font, clones its material into an
 * outlined-with-shadow variant and a plain variant, then draws every sprite from a shape test.
 * Make samples each pixel against that test and stores coverage as alpha on a white texture, so
 * colour comes from whatever tints the sprite. Ribbon and the RoundRect sprites carry 9-slice
 * borders. Until a font is found Font, the materials and the sprites stay null and TryInit returns
 * false, so callers retry later; the palette is static and needs no init.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace PEAK_AIO.UI;

/// <summary>
/// Shared look for every AIO screen/panel: the game's display font, two text
/// materials (outlined and plain), and a set of sprites generated in code.
/// </summary>
internal static class AioTheme
{
    public static TMP_FontAsset Font;
    public static Material TextOutlined;
    public static Material TextPlain;      // outline and underlay off
    public static Sprite Ribbon, Round, RoundSmall, RoundOutline, Dash, Circle, Check, BoxOutline;

    public static bool Ready => Font != null;

    public static bool TryInit()
    {
        // Font doubles as the init flag, so repeat calls return at once without rebuilding
        // materials or sprites.
        if (Font != null) return true;

        var all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        if (all == null || all.Length == 0) return false;   // no fonts loaded yet

        // Prefer the DarumaDrop display face.
        Font = all.FirstOrDefault(f => f != null && f.name.IndexOf("DarumaDrop", System.StringComparison.OrdinalIgnoreCase) >= 0)
            ?? TMP_Settings.defaultFontAsset
            ?? all.FirstOrDefault(f => f != null);
        // Null only when no name matched, TMP has no default and every found asset was null; init
        // then stays pending.
        if (Font == null) return false;

        // keyword states are per-material, so toggling them never leaks into any other UI
        TextOutlined = new Material(Font.material) { name = "PEAKAIO_Outlined" };
        SetOutline(TextOutlined, 0.11f, new Color(0.12f, 0.08f, 0.06f, 0.9f));

        // soft drop shadow under the text
        TrySet(TextOutlined, "UNDERLAY_ON", "_UnderlayColor", new Color(0f, 0f, 0f, 0.35f));
        // A negative Y offset drops the shadow below the glyphs.
        TextOutlined.SetFloat("_UnderlayOffsetY", -0.35f);
        TextOutlined.SetFloat("_UnderlaySoftness", 0.25f);

        TextPlain = new Material(Font.material) { name = "PEAKAIO_Plain" };
        TextPlain.DisableKeyword("OUTLINE_ON");
        TextPlain.DisableKeyword("UNDERLAY_ON");
        // _FaceDilate keeps the font material's own value here, unlike the 0.05 SetOutline gives
        // the outlined variant.
        TextPlain.SetFloat("_OutlineWidth", 0f);

        BuildSprites();
        Plugin.Logger?.LogInfo("[PEAK AIO] UI font: " + Font.name);
        return true;
    }

    private static void SetOutline(Material m, float width, Color c)
    {
        m.EnableKeyword("OUTLINE_ON");
        m.SetFloat("_OutlineWidth", width);
        m.SetColor("_OutlineColor", c);
        m.SetFloat("_FaceDilate", 0.05f);   // thicker overall text
    }

    private static void TrySet(Material m, string keyword, string colorProp, Color c)
    {
        // The keyword is enabled even if the shader lacks the colour property; only the colour set
        // is skipped.
        m.EnableKeyword(keyword);
        if (m.HasProperty(colorProp)) m.SetColor(colorProp, c);
    }

    private static void BuildSprites()
    {
        // ribbon: wider than tall, ends pinched to points
        Ribbon = Make("Ribbon", 96, 64, (x, y) =>
        {
            // At the middle row (y = 32) h is 0 and pinch is 14, so x must lie in 14..82; near y =
            // 2 h is about 0.94 and pinch under 1, giving almost the full width. The 18-px side
            // borders keep the notched ends from stretching.
            float cy = 32f, h = Mathf.Abs(y - cy) / cy;
            float pinch = 14f * (1f - h);
            return x >= pinch && x <= 96f - pinch && y >= 2f && y <= 62f;
        }, new Vector4(18f, 0f, 18f, 0f));

        // round-rects are 9-sliced so the corner radius never distorts
        Round = RoundRect("Round", 22, false, 0);
        RoundSmall = RoundRect("RoundSmall", 9, false, 0);
        RoundOutline = RoundRect("RoundOutline", 22, true, 3);
        BoxOutline = RoundRect("BoxOutline", 8, true, 4);

        // Pixels 1 to 9 are fully covered and the rest empty, so tiled with Repeat it gives 9-px
        // dashes with 7-px gaps.
        Dash = Make("Dash", 16, 4, (x, y) => x >= 1f && x <= 10f, Vector4.zero, true);  // tiled
        // Radius 30 inside 64 px leaves a 2-px clear margin.
        Circle = Make("Circle", 64, 64, (x, y) => new Vector2(x - 32f, y - 32f).sqrMagnitude <= 30f * 30f, Vector4.zero);
        Check = Make("Check", 64, 64, (x, y) =>
        {
            // check mark: two strokes
            var p = new Vector2(x, y);
            return SegDist(p, new Vector2(12, 34), new Vector2(26, 18)) < 6.5f
                || SegDist(p, new Vector2(26, 18), new Vector2(53, 48)) < 6.5f;
        }, Vector4.zero);
    }

    private static Sprite RoundRect(string name, int r, bool hollow, int thick)
    {
        // For r = 22, s is 48 and each border is 23 px, leaving a 2-px centre strip to stretch;
        // RoundDist places the shape's edge 1 px in from the texture edge.
        int s = r * 2 + 4;
        return Make(name, s, s, (x, y) =>
        {
            // hollow keeps a `thick`-px wall
            float d = RoundDist(x, y, s, s, r);
            if (!hollow) return d <= 0f;
            // Keeps points with distance in (-thick, 0], a ring thick px wide along the edge.
            return d <= 0f && d > -thick;
        }, new Vector4(r + 1, r + 1, r + 1, r + 1));
    }

    /// <summary>negative inside, 0 on the edge, positive outside a w×h rounded rect</summary>
    private static float RoundDist(float x, float y, float w, float h, float r)
    {
        // qx and qy measure past an inner box whose half-size is half the texture minus a 1-px
        // margin minus r; rounding that box by r gives the corner arcs.
        float qx = Mathf.Abs(x - w * 0.5f) - (w * 0.5f - 1f - r);
        float qy = Mathf.Abs(y - h * 0.5f) - (h * 0.5f - 1f - r);
        float ax = Mathf.Max(qx, 0f), ay = Mathf.Max(qy, 0f);
        return Mathf.Sqrt(ax * ax + ay * ay) + Mathf.Min(Mathf.Max(qx, qy), 0f) - r;
    }

    private static float SegDist(Vector2 p, Vector2 a, Vector2 b)
    {
        var ab = b - a;
        // t projects p onto the segment, clamped to 0..1, so points beyond either end measure to
        // that endpoint.
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
        return Vector2.Distance(p, a + ab * t);
    }

    /// <summary>white sprite whose alpha is the shape; edge alpha is 4x4 supersampled</summary>
    private static Sprite Make(string name, int w, int h, System.Func<float, float, bool> inside, Vector4 border, bool wrap = false)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
        {
            name = "PEAKAIO_" + name,
            wrapMode = wrap ? TextureWrapMode.Repeat : TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            hideFlags = HideFlags.HideAndDontSave,
        };
        var px = new Color32[w * h];
        for (int py = 0; py < h; py++)
            for (int ppx = 0; ppx < w; ppx++)
            {
                int hits = 0;
                for (int sy = 0; sy < 4; sy++)
                    for (int sx = 0; sx < 4; sx++)
                        if (inside(ppx + (sx + 0.5f) / 4f, py + (sy + 0.5f) / 4f)) hits++;
                // Alpha is coverage out of 16 samples: 16 hits give 255, 8 give 127 by integer
                // division. py indexes rows, so y counts from the texture's bottom.
                px[py * w + ppx] = new Color32(255, 255, 255, (byte)(hits * 255 / 16));
            }
        tex.SetPixels32(px);
        // Freeing the CPU copy means these pixels cannot be read back later.
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        var sprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f),
                                   pixelsPerUnit: 100f, extrude: 0, meshType: SpriteMeshType.FullRect, border: border);
        sprite.name = "PEAKAIO_" + name;
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    // ---------------- palette ----------------

    public static readonly Color Orange = new Color32(214, 86, 34, 255);
    public static readonly Color Mustard = new Color32(214, 156, 28, 255);
    public static readonly Color Blue = new Color32(44, 136, 186, 255);
    public static readonly Color Purple = new Color32(122, 56, 192, 255);
    public static readonly Color Red = new Color32(164, 38, 50, 255);
    public static readonly Color Green = new Color32(82, 150, 62, 255);

    public static readonly Color[] TabColors = { Orange, Mustard, Blue, Purple, Red, Green };

    public static readonly Color Cream = new Color32(240, 233, 214, 255);
    public static readonly Color CreamDim = new Color32(196, 188, 170, 255);
    public static readonly Color Ink = new Color32(46, 34, 28, 255);
    public static readonly Color Panel = new Color(0.075f, 0.068f, 0.062f, 0.97f);
    public static readonly Color Card = new Color(1f, 0.97f, 0.9f, 0.05f);
    public static readonly Color Track = new Color(0f, 0f, 0f, 0.45f);
    public static readonly Color Row = new Color(1f, 0.97f, 0.9f, 0.07f);
    public static readonly Color RowHover = new Color(1f, 0.97f, 0.9f, 0.16f);

    /// <summary>
    /// Alpha lerps toward 1 too; Lighter(Orange, 0.5) gives roughly (0.92, 0.67, 0.57) in RGB.
    /// </summary>
    public static Color Lighter(Color c, float t) => Color.Lerp(c, Color.white, t);
    public static Color Darker(Color c, float t) => Color.Lerp(c, Color.black, t);
}
