// Stand-in for Futile's engine side: the Futile component (resolution levels,
// stages, SignalUpdate every frame), the screen in points, the atlas manager
// (atlas descriptions in TexturePacker's JSON, images, a fixed-width font), and
// touches dispatched to single-touch targets from the topmost drawn down.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class FutileParams
{
    internal List<float[]> levels = new List<float[]>();
    public bool shouldLerpToNearestResolutionLevel;
    public int targetFrameRate;

    /// <summary>
    /// The four orientation flags are ignored; Futile uses them to set which screen orientations
    /// the app supports.
    /// </summary>
    public FutileParams(bool landscapeLeft, bool landscapeRight, bool portrait, bool portraitUpsideDown)
    {
    }

    /// <summary>
    /// resourceSuffix is dropped, so paths load exactly as given; Futile appends the chosen level's
    /// suffix to atlas, image and font paths when loading.
    /// </summary>
    public void AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
    {
        levels.Add(new float[] { maxLength, displayScale, resourceScale });
    }
}

public class FScreen
{
    public float width, height, halfWidth, halfHeight;
    public int pixelWidth, pixelHeight;

    internal FScreen(int pixelWidth, int pixelHeight, float displayScale)
    {
        this.pixelWidth = pixelWidth;
        this.pixelHeight = pixelHeight;
        width = pixelWidth / displayScale;
        height = pixelHeight / displayScale;
        halfWidth = width / 2;
        halfHeight = height / 2;
    }
}

public class Futile : MonoBehaviour
{
    public static Futile instance;
    public static FStage stage;
    public static float displayScale = 1f, displayScaleInverse = 1f, resourceScale = 1f;
    public static FScreen screen;
    public static FAtlasManager atlasManager;
    public static FTouchManager touchManager;
    internal static List<FStage> stages = new List<FStage>();

    public event Action SignalUpdate;
    public Camera camera;

    void Awake()
    {
        instance = this;
        stages = new List<FStage>();
        atlasManager = new FAtlasManager();
        touchManager = new FTouchManager();
        camera = new Camera();
    }

    // Picks the first resolution level (by max length) that holds the screen's long side.
    public void Init(FutileParams p)
    {
        int length = Math.Max(Screen.width, Screen.height);
        p.levels.Sort((a, b) => a[0].CompareTo(b[0]));
        float[] level = p.levels[p.levels.Count - 1];
        foreach (float[] l in p.levels)
        {
            if (length <= l[0])
            {
                level = l;
                break;
            }
        }
        // The level's display scale is used as is, because shouldLerpToNearestResolutionLevel and
        // targetFrameRate are never read here; Futile adjusts the display scale to the screen when
        // the flag is set and passes targetFrameRate to Unity.
        displayScale = level[1];
        displayScaleInverse = 1f / displayScale;
        resourceScale = level[2];
        screen = new FScreen(Screen.width, Screen.height, displayScale);
        stage = new FStage("Futile.stage");
        AddStageAtIndex(stage, 0);
    }

    public static void AddStageAtIndex(FStage s, int index)
    {
        stages.Remove(s);
        stages.Insert(Math.Min(index, stages.Count), s);
        s.HandleAddedToStage();
    }

    public static void RemoveStage(FStage s)
    {
        if (stages.Remove(s)) s.HandleRemovedFromStage();
    }

    void Update()
    {
        touchManager.Update();
        if (SignalUpdate != null)
        {
            SignalUpdate();
        }
    }

    // Every node on a stage, bottom stage first, each container before its children.
    public static List<FNode> DrawOrder()
    {
        List<FNode> nodes = new List<FNode>();
        foreach (FStage s in stages.ToArray())
        {
            Collect(s, nodes);
        }
        return nodes;
    }

    static void Collect(FNode n, List<FNode> nodes)
    {
        nodes.Add(n);
        FContainer c = n as FContainer;
        if (c != null)
        {
            foreach (FNode child in c.children)
            {
                Collect(child, nodes);
            }
        }
    }
}

public class FAtlasElement
{
    public string name;
    public Vector2 sourceSize;
}

public class FAtlas
{
    public string name;
    public Texture texture;
    public List<FAtlasElement> elements = new List<FAtlasElement>();
}

public class FTextParams
{
    public float kerningOffset;
}

public class FFont
{
    public FTextParams textParams = new FTextParams();
    public float lineHeight, glyphAdvance;
}

public class FAtlasManager
{
    List<FAtlas> _atlases = new List<FAtlas>();
    Dictionary<string, FAtlasElement> _elements = new Dictionary<string, FAtlasElement>();
    Dictionary<string, FFont> _fonts = new Dictionary<string, FFont>();

    FAtlas AddAtlas(string name, Texture texture)
    {
        FAtlas atlas = new FAtlas();
        atlas.name = name;
        atlas.texture = texture;
        _atlases.Add(atlas);
        return atlas;
    }

    void AddElement(FAtlas atlas, string name, float w, float h)
    {
        FAtlasElement e = new FAtlasElement();
        e.name = name;
        e.sourceSize = new Vector2(w / Futile.resourceScale, h / Futile.resourceScale);
        atlas.elements.Add(e);
        _elements[name] = e;
    }

    // TexturePacker JSON (hash): {"frames":{"name.png":{"frame":{"x","y","w","h"},"sourceSize":{"w","h"}}},"meta":{"size":{"w","h"}}}
    public void LoadAtlas(string path)
    {
        if (GetAtlasWithName(path) != null) return;
        TextAsset data = Resources.Load(path) as TextAsset;
        if (data == null) throw new FutileException("Couldn't load the atlas data from: " + path);
        JsonElement root = JsonDocument.Parse(data.text).RootElement;
        JsonElement size = root.GetProperty("meta").GetProperty("size");
        // The texture is a blank one of the size given in meta, while Futile loads the atlas image
        // itself from the same resources path.
        FAtlas atlas = AddAtlas(path, new Texture2D(size.GetProperty("w").GetInt32(), size.GetProperty("h").GetInt32()));
        foreach (JsonProperty frame in root.GetProperty("frames").EnumerateObject())
        {
            JsonElement src;
            if (!frame.Value.TryGetProperty("sourceSize", out src)) src = frame.Value.GetProperty("frame");
            string name = frame.Name.EndsWith(".png") ? frame.Name.Substring(0, frame.Name.Length - 4) : frame.Name;
            AddElement(atlas, name, src.GetProperty("w").GetSingle(), src.GetProperty("h").GetSingle());
        }
    }

    public void LoadImage(string path)
    {
        if (GetAtlasWithName(path) != null) return;
        Texture2D tex = Resources.Load(path) as Texture2D;
        if (tex == null) throw new FutileException("Couldn't load the image: " + path);
        AddElement(AddAtlas(path, tex), path, tex.width, tex.height);
    }

    // BMFont text config; the placeholder font is fixed-width: its first glyph's advance serves for all.
    public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY)
    {
        // offsetX and offsetY are ignored, and so are kerning pairs; Futile shifts every glyph by
        // the offsets.
        GetElementWithName(elementName);
        TextAsset config = Resources.Load(configPath) as TextAsset;
        if (config == null) throw new FutileException("Couldn't load the font config: " + configPath);
        FFont font = new FFont();
        foreach (string line in config.text.Split('\n'))
        {
            foreach (string part in line.Trim().Split(' '))
            {
                if (part.StartsWith("lineHeight=")) font.lineHeight = float.Parse(part.Substring(11));
                if (part.StartsWith("xadvance=") && font.glyphAdvance == 0) font.glyphAdvance = float.Parse(part.Substring(9));
            }
        }
        _fonts[name] = font;
    }

    public FFont GetFontWithName(string name)
    {
        FFont f;
        if (!_fonts.TryGetValue(name, out f)) throw new FutileException("Couldn't find font named '" + name + "'");
        return f;
    }

    public void ActuallyUnloadAtlasOrImage(string name)
    {
        FAtlas atlas = GetAtlasWithName(name);
        if (atlas == null) return;
        _atlases.Remove(atlas);
        foreach (FAtlasElement e in atlas.elements)
        {
            _elements.Remove(e.name);
        }
    }

    public FAtlas LoadAtlasFromTexture(string name, Texture t)
    {
        FAtlas atlas = AddAtlas(name, t);
        AddElement(atlas, name, t.width, t.height);
        return atlas;
    }

    public FAtlasElement GetElementWithName(string name)
    {
        FAtlasElement e;
        if (name == null || !_elements.TryGetValue(name, out e)) throw new FutileException("Couldn't find element named '" + name + "'");
        return e;
    }

    public FAtlas GetAtlasWithName(string name)
    {
        return _atlases.Find(a => a.name == name);
    }
}

public class FutileException : Exception
{
    public FutileException(string message) : base(message)
    {
    }
}

public class FTouch
{
    public Vector2 position;
}

public interface FSingleTouchableInterface
{
    bool HandleSingleTouchBegan(FTouch touch);
    void HandleSingleTouchMoved(FTouch touch);
    void HandleSingleTouchEnded(FTouch touch);
    void HandleSingleTouchCanceled(FTouch touch);
}

public class FTouchManager
{
    List<FSingleTouchableInterface> _targets = new List<FSingleTouchableInterface>();
    FSingleTouchableInterface _captured;

    public void AddSingleTouchTarget(FSingleTouchableInterface t)
    {
        if (!_targets.Contains(t)) _targets.Add(t);
    }

    public void RemoveSingleTouchTarget(FSingleTouchableInterface t)
    {
        _targets.Remove(t);
        if (_captured == t) _captured = null;
    }

    // Targets on a stage, the last drawn first (higher stage first, children before their container).
    List<FSingleTouchableInterface> Ordered()
    {
        List<FNode> order = Futile.DrawOrder();
        List<FSingleTouchableInterface> list = new List<FSingleTouchableInterface>();
        for (int i = order.Count - 1; i >= 0; i--)
        {
            FSingleTouchableInterface t = order[i] as FSingleTouchableInterface;
            if (t != null && _targets.Contains(t)) list.Add(t);
        }
        return list;
    }

    /// <summary>
    /// Only Input touches are read, while Futile also turns mouse input into touches, so without
    /// touch input no target here is ever touched.
    /// </summary>
    internal void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch ut = Input.GetTouch(i);
            FTouch touch = new FTouch();
            touch.position = new Vector2(ut.position.x * Futile.displayScaleInverse - Futile.screen.halfWidth, ut.position.y * Futile.displayScaleInverse - Futile.screen.halfHeight);
            if (ut.phase == TouchPhase.Began)
            {
                _captured = null;
                foreach (FSingleTouchableInterface t in Ordered())
                {
                    if (_targets.Contains(t) && t.HandleSingleTouchBegan(touch))
                    {
                        _captured = t;
                        break;
                    }
                }
            }
            else if (_captured != null)
            {
                FSingleTouchableInterface t = _captured;
                if (ut.phase == TouchPhase.Moved) t.HandleSingleTouchMoved(touch);
                else if (ut.phase == TouchPhase.Ended) { _captured = null; t.HandleSingleTouchEnded(touch); }
                else if (ut.phase == TouchPhase.Canceled) { _captured = null; t.HandleSingleTouchCanceled(touch); }
            }
        }
    }
}

public static class RXRandom
{
    static System.Random _rand = new System.Random();

    public static int Int() { return _rand.Next(); }
    public static int Range(int a, int b) { return b <= a ? a : _rand.Next(a, b); }
    public static float Range(float a, float b) { return a + (float)_rand.NextDouble() * (b - a); }
}

public static class RXColorExtensions
{
    public static Color CloneWithNewAlpha(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }
}

public static class RXRectExtensions
{
    public static Rect CloneWithExpansion(this Rect r, float amount)
    {
        return new Rect(r.x - amount, r.y - amount, r.width + amount * 2, r.height + amount * 2);
    }

    public static Rect CloneAndMultiply(this Rect r, float m)
    {
        return new Rect(r.x * m, r.y * m, r.width * m, r.height * m);
    }
}
