// Stand-in for Unity's application, logging, saved preferences, Resources folder,
// textures, WWW downloads, Social (the sign-in, which never succeeds here) and
// audio (which plays nothing but keeps what is playing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, IPhonePlayer, Android
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static bool isEditor = false;
        public static string persistentDataPath { get; internal set; } = Path.GetFullPath("PlayerData");

        public static void OpenURL(string url)
        {
            Console.WriteLine("OPEN URL " + url);
        }

        public static void CaptureScreenshot(string file)
        {
            // Unity saves a PNG of the screen to this file; this stub writes only a log line and
            // creates no file.
            Debug.Log("CaptureScreenshot is not available here: " + file);
        }

        public static void Quit()
        {
            UnityPlayer.quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object o)
        {
            Console.Error.WriteLine(o);
        }
    }

    // Kept in PlayerPrefs.json under persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _prefs = new Dictionary<string, JsonElement>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Reload()
        {
            _prefs = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        static void Set(string k, object v)
        {
            _prefs[k] = JsonSerializer.SerializeToElement(v);
            Save();
        }

        static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_prefs));
        }

        public static bool HasKey(string k) { return _prefs.ContainsKey(k); }
        public static void DeleteKey(string k) { if (_prefs.Remove(k)) Save(); }
        public static void SetString(string k, string v) { Set(k, v); }
        public static void SetInt(string k, int v) { Set(k, v); }
        public static void SetFloat(string k, float v) { Set(k, (double)v); }

        public static string GetString(string k)
        {
            JsonElement e;
            return _prefs.TryGetValue(k, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : string.Empty;
        }

        public static int GetInt(string k, int d)
        {
            JsonElement e;
            int v;
            return _prefs.TryGetValue(k, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v) ? v : d;
        }

        public static float GetFloat(string k, float d)
        {
            JsonElement e;
            return _prefs.TryGetValue(k, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : d;
        }

        public static float GetFloat(string k)
        {
            return GetFloat(k, 0f);
        }
    }

    // Loads Resources/<path>.txt (TextAsset), .png (Texture2D) or .wav (AudioClip) beside the program.
    public static class Resources
    {
        static Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object o;
            if (_loaded.TryGetValue(path, out o))
            {
                return o;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".txt"))
            {
                o = new TextAsset(File.ReadAllText(file + ".txt"));
            }
            else if (File.Exists(file + ".png"))
            {
                Texture2D t = new Texture2D(0, 0);
                t.LoadImage(File.ReadAllBytes(file + ".png"));
                o = t;
            }
            else if (File.Exists(file + ".wav"))
            {
                o = new AudioClip();
            }
            if (o != null)
            {
                o.name = Path.GetFileName(path);
            }
            _loaded[path] = o;
            return o;
        }
    }

    public class TextAsset : Object
    {
        public string text;

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public enum FilterMode
    {
        Point, Bilinear, Trilinear
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int w, int h)
        {
            width = w;
            height = h;
        }

        /// <summary>
        /// The format and mipmap arguments are ignored here, unlike Unity, which creates the
        /// texture with them.
        /// </summary>
        public Texture2D(int w, int h, TextureFormat f, bool mipmap) : this(w, h)
        {
        }

        // Reads the size from the PNG header; the pixels are not kept.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        /// <summary>
        /// This does nothing here; Unity copies the pixels of the active render target into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect r, int x, int y)
        {
        }

        public byte[] EncodeToPNG()
        {
            // This stub always returns an empty array, where Unity returns the texture encoded as
            // PNG bytes.
            return new byte[0];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// The depth argument is ignored here; Unity uses it as the bit count of the depth buffer.
        /// </summary>
        public RenderTexture(int w, int h, int depth)
        {
            width = w;
            height = h;
        }
    }

    // A real HTTP GET (HttpClient honours the http_proxy setting); isDone when answered.
    public class WWW
    {
        static HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) };
        Task<HttpResponseMessage> _request;
        string _text;
        string _error;
        bool _read;

        public WWW(string url)
        {
            _request = _client.GetAsync(url);
        }

        public bool isDone { get { return _request.IsCompleted; } }
        public string text { get { Read(); return _text; } }
        public string error { get { Read(); return _error; } }

        void Read()
        {
            if (_read || !_request.IsCompleted)
            {
                return;
            }
            _read = true;
            if (_request.IsFaulted || _request.IsCanceled)
            {
                _error = _request.IsFaulted ? _request.Exception.GetBaseException().Message : "timed out";
                _text = string.Empty;
                return;
            }
            HttpResponseMessage r = _request.Result;
            _text = r.Content.ReadAsStringAsync().Result;
            if (!r.IsSuccessStatusCode)
            {
                _error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
        }
    }

    // Social.localUser stands in for the Google Play sign-in: it never signs in.
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser = new LocalUser();

        class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    // Plays nothing; keeps what is playing so the start program can show it.
    public class AudioSource : Behaviour
    {
        internal static List<AudioSource> all = new List<AudioSource>();
        static List<string> _oneShots = new List<string>();

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = clip != null;
            if (!all.Contains(this)) all.Add(this);
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c != null) _oneShots.Add(c.name);
        }

        // What is playing now, and the one-shot sounds played since the last call.
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            foreach (AudioSource s in all)
            {
                if (s.isPlaying) lines.Add("audio " + s.clip.name + (s.loop ? " (loop)" : string.Empty));
            }
            foreach (string n in _oneShots)
            {
                lines.Add("sound " + n);
            }
            _oneShots.Clear();
            return lines;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}
