// Stand-in for Prime31's iCloud key-value store: P31Prefs.json in the save folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class P31Prefs
{
    static Dictionary<string, string> _prefs;
    static string _file;

    // Loaded again whenever the save folder changes.
    static Dictionary<string, string> Prefs
    {
        get
        {
            string f = Path.Combine(Application.persistentDataPath, "P31Prefs.json");
            if (f != _file)
            {
                _file = f;
                _prefs = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) : new Dictionary<string, string>();
            }
            return _prefs;
        }
    }

    static void Save() { File.WriteAllText(_file, JsonSerializer.Serialize(_prefs)); }

    public static bool hasKey(string k) { return Prefs.ContainsKey(k); }
    public static string getString(string k) { string v; return Prefs.TryGetValue(k, out v) ? v : ""; }
    public static void setString(string k, string v) { Prefs[k] = v; Save(); }
    public static void removeAll() { Prefs.Clear(); Save(); }
    public static bool synchronize() { return true; }
}
