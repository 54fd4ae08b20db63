/*
 * Helpers shared across the game. They cover the key, length and value block format used by saves,
 * enum lists written as numbers, readable durations, Unix time in seconds, MD5 hex digests and
 * input filtering. It also adds a safe last-item lookup for lists and a sprite's screen rectangle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class NBUtils
{
    static DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // A block is a run of "key=length:value" entries; values are skipped by their
    // length, so a value may itself be a block.
    public static string blockStr(this string key, int value)
    {
        return blockStr(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static string blockStr(this string key, string value)
    {
        // A null value is written as an empty one, so it reads back as "" rather than null.
        value = value ?? string.Empty;
        return key + "=" + value.Length + ":" + value;
    }

    // the value stored under key, null when there is none
    public static string GetBlock(this string block, string key)
    {
        int pos = 0;
        // Only top-level keys are matched; a nested key needs another GetBlock on its parent's
        // value. For "a=2:xyb=1:z", key a gives length 2 and value "xy", and pos = 3 + 1 + 2 = 6
        // moves to b. Because values are skipped by length, a '=' or ':' inside a value is never
        // read as a separator. The first entry with the key wins.
        while (block != null && pos < block.Length)
        {
            int eq = block.IndexOf('=', pos);
            int colon = block.IndexOf(':', eq);
            int len = int.Parse(block.Substring(eq + 1, colon - eq - 1));
            if (block.Substring(pos, eq - pos) == key)
            {
                return block.Substring(colon + 1, len);
            }
            pos = colon + 1 + len;
        }
        return null;
    }

    public static bool HasBlock(this string block, string key)
    {
        // A key stored with an empty value still counts as present.
        return GetBlock(block, key) != null;
    }

    // enum values as a comma list of their numbers
    public static string enumsStr<T>(IEnumerable<T> values) where T : Enum
    {
        // Step3 and Step7, for example, become "3,7".
        return string.Join(",", values.Select(v => Convert.ToInt32(v)));
    }

    public static List<T> enumsFromStr<T>(string s) where T : Enum
    {
        // Empty entries are skipped, so "" gives an empty list. Any other text that is not a
        // number makes int.Parse throw.
        return s.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => (T)Enum.ToObject(typeof(T), int.Parse(v))).ToList();
    }

    public static string secondsToString(int s)
    {
        if (s < 0) s = 0;
        // Only the two largest units are shown. 90061 gives "1d 1h", 3725 gives "1h 2m", 75 gives
        // "1m 15s", and a negative value gives "0s".
        if (s >= 86400) return (s / 86400) + "d " + (s % 86400 / 3600) + "h";
        if (s >= 3600) return (s / 3600) + "h " + (s % 3600 / 60) + "m";
        if (s >= 60) return (s / 60) + "m " + (s % 60) + "s";
        return s + "s";
    }

    public static double ToUnixTimestamp(DateTime d)
    {
        // The time is taken to UTC first, and the reverse below returns local time, so a round
        // trip gives back the same moment.
        return (d.ToUniversalTime() - _epoch).TotalSeconds;
    }

    public static DateTime ConvertFromUnixTimestamp(double t)
    {
        return _epoch.AddSeconds(t).ToLocalTime();
    }

    public static Vector2 globalPosition(FNode n)
    {
        return n.LocalToGlobal(Vector2.zero);
    }

    public static string CalculateMD5Hash(string s)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(s));
        // Always 32 lowercase hex digits, taken from the string's UTF-8 bytes.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string playerID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // keeps letters, digits, simple punctuation, backspace and newline
    public static string cleanString(string s, string replacement)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in s ?? string.Empty)
        {
            if (char.IsLetterOrDigit(c) || " .'!?&-\b\n".IndexOf(c) >= 0)
                sb.Append(c);
            else
                sb.Append(replacement);
        }
        return sb.ToString();
    }
}

public static class ListExtensions
{
    public static T GetLastObject<T>(this List<T> list)
    {
        // An empty list gives default(T), which is null for classes. Callers test for that instead
        // of catching an exception.
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }
}

public static class FSpriteExtension
{
    // the sprite's bounds in screen points
    public static Rect GlobalRect(this FSprite s)
    {
        Rect r = s.textureRect;
        Vector2 a = s.LocalToGlobal(new Vector2(r.x, r.y));
        Vector2 b = s.LocalToGlobal(new Vector2(r.x + r.width, r.y + r.height));
        // Two opposite corners of the texture rect are mapped to screen points, then min and abs
        // are applied. This keeps the width and height positive even when the sprite is flipped by
        // a negative scale.
        return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
    }
}
