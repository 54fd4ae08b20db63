// Part of the Futile stand-in for the start program: says what is on screen
// (visible labels and sprites with their screen positions in points, origin at
// the centre) and finds where a named sprite or label is, so it can be tapped.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class FScreenDump
{
    // The node's drawn rectangle in screen points, or null when it draws nothing.
    public static Rect? ScreenRect(FNode n)
    {
        Rect r;
        if (n is FSprite) r = ((FSprite)n).textureRect;
        else if (n is FLabel) r = ((FLabel)n).textRect;
        else return null;
        Vector2 a = n.LocalToGlobal(new Vector2(r.x, r.y)), b = n.LocalToGlobal(new Vector2(r.xMax, r.yMax));
        Vector2 c = n.LocalToGlobal(new Vector2(r.x, r.yMax)), d = n.LocalToGlobal(new Vector2(r.xMax, r.y));
        float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
        float y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
        return new Rect(x0, y0, x1 - x0, y1 - y0);
    }

    // Shown: on a stage, not hidden or transparent itself or through a container, and on the screen.
    public static bool Shown(FNode n, out Rect rect)
    {
        Rect? r = ScreenRect(n);
        rect = r ?? new Rect();
        if (r == null || n.concatenatedAlpha <= 0 || rect.width <= 0 || rect.height <= 0) return false;
        FScreen s = Futile.screen;
        return rect.x <= s.halfWidth && rect.xMax >= -s.halfWidth && rect.y <= s.halfHeight && rect.yMax >= -s.halfHeight;
    }

    static string Num(float f)
    {
        return Math.Round(f, 1).ToString("0.#", CultureInfo.InvariantCulture);
    }

    public static List<string> Describe()
    {
        List<string> lines = new List<string>();
        foreach (FNode n in Futile.DrawOrder())
        {
            Rect r;
            if (n is FStage) lines.Add("stage " + ((FStage)n).name);
            else if (Shown(n, out r))
            {
                string pos = Num(r.x + r.width / 2) + "," + Num(r.y + r.height / 2);
                if (n is FLabel) lines.Add("  label \"" + ((FLabel)n).text.Replace("\n", "\\n") + "\" " + pos);
                else lines.Add("  sprite " + ((FSprite)n).element.name + " " + pos + " " + Num(r.width) + "x" + Num(r.height));
            }
        }
        return lines;
    }

    // Centre of the topmost shown sprite with that element name, else of the topmost shown label with that text.
    public static bool Find(string name, out Vector2 centre)
    {
        centre = Vector2.zero;
        Rect? sprite = null, label = null;
        foreach (FNode n in Futile.DrawOrder())
        {
            Rect r;
            if (!Shown(n, out r)) continue;
            if (n is FSprite && ((FSprite)n).element.name == name) sprite = r;
            if (n is FLabel && ((FLabel)n).text == name) label = r;
        }
        Rect? found = sprite ?? label;
        if (found == null) return false;
        centre = new Vector2(found.Value.x + found.Value.width / 2, found.Value.y + found.Value.height / 2);
        return true;
    }
}
