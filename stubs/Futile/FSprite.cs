// Stand-in for Futile's drawables: sprites (with the sliced and repeating
// kinds), labels measured with a fixed-width font, and the simple button.
// Nothing is rendered; sizes, anchors and colours are kept for layout and hit tests.
using System;
using UnityEngine;

public class FSprite : FNode
{
    protected FAtlasElement _element;
    protected float _anchorX = 0.5f, _anchorY = 0.5f;
    public Color color = Color.white;

    protected FSprite()
    {
    }

    public FSprite(string elementName)
    {
        _element = Futile.atlasManager.GetElementWithName(elementName);
    }

    public FAtlasElement element { get { return _element; } set { _element = value; } }
    public float anchorX { get { return _anchorX; } set { _anchorX = value; } }
    public float anchorY { get { return _anchorY; } set { _anchorY = value; } }

    protected virtual float baseWidth { get { return _element.sourceSize.x; } }
    protected virtual float baseHeight { get { return _element.sourceSize.y; } }

    public Rect textureRect { get { return new Rect(-_anchorX * baseWidth, -_anchorY * baseHeight, baseWidth, baseHeight); } }

    public virtual float width { get { return _scaleX * baseWidth; } set { _scaleX = value / baseWidth; } }
    public virtual float height { get { return _scaleY * baseHeight; } set { _scaleY = value / baseHeight; } }

    public void SetElementByName(string name)
    {
        _element = Futile.atlasManager.GetElementWithName(name);
    }

    public void SetAnchor(float x, float y)
    {
        _anchorX = x;
        _anchorY = y;
    }

    public Rect GetTextureRectRelativeToContainer()
    {
        Rect r = textureRect;
        return new Rect(r.x * _scaleX + _x, r.y * _scaleY + _y, r.width * _scaleX, r.height * _scaleY);
    }
}

// A sprite stretched to a size (width and height are that size, not a scale).
public class FSliceSprite : FSprite
{
    protected float _width, _height;

    /// <summary>
    /// The four insets are ignored, so the whole image stretches to width and height; Futile's
    /// slice sprite keeps those border bands unstretched.
    /// </summary>
    public FSliceSprite(string elementName, float width, float height, float insetTop, float insetRight, float insetBottom, float insetLeft) : base(elementName)
    {
        _width = width;
        _height = height;
    }

    protected override float baseWidth { get { return _width; } }
    protected override float baseHeight { get { return _height; } }
    public override float width { get { return _width; } set { _width = value; } }
    public override float height { get { return _height; } set { _height = value; } }
}

// An image repeated over a size, scrolled by scrollX.
public class FRepeatSprite : FSliceSprite
{
    public float scrollX;

    public FRepeatSprite(string elementName, float width, float height) : base(elementName, width, height, 0, 0, 0, 0)
    {
    }
}

public class FLabel : FNode
{
    FFont _font;
    string _text;
    public float anchorX = 0.5f, anchorY = 0.5f;
    public Color color = Color.white;

    public FLabel(string fontName, string text)
    {
        _font = Futile.atlasManager.GetFontWithName(fontName);
        _text = text ?? string.Empty;
    }

    public string text { get { return _text; } set { _text = value ?? string.Empty; } }

    // Fixed-width font: every glyph is as wide as the font's advance plus its kerning offset.
    public Rect textRect
    {
        get
        {
            string[] lines = _text.Split('\n');
            int longest = 0;
            foreach (string l in lines)
            {
                longest = Math.Max(longest, l.Length);
            }
            float w = longest * (_font.glyphAdvance + _font.textParams.kerningOffset);
            float h = lines.Length * _font.lineHeight;
            return new Rect(-anchorX * w, -anchorY * h, w, h);
        }
    }

    /// <summary>
    /// Empty here, while Futile builds the letter quads from the font in this method; no label
    /// geometry is ever made, and textRect measures the text instead.
    /// </summary>
    public void CreateTextQuads()
    {
    }

    public void SetAnchor(float x, float y)
    {
        anchorX = x;
        anchorY = y;
    }
}

public class FButton : FContainer, FSingleTouchableInterface
{
    public FSprite sprite;
    public event Action<FButton> SignalRelease;

    /// <summary>
    /// Only the up image is taken and it never changes; Futile's button also shows a down image
    /// while pressed and fires SignalPress when a touch begins, and this stub has neither.
    /// </summary>
    public FButton(string upElementName)
    {
        sprite = new FSprite(upElementName);
        AddChild(sprite);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.touchManager.AddSingleTouchTarget(this);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.touchManager.RemoveSingleTouchTarget(this);
    }

    public bool HandleSingleTouchBegan(FTouch touch)
    {
        return isVisible && sprite.textureRect.Contains(sprite.GlobalToLocal(touch.position));
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {
    }

    public void HandleSingleTouchEnded(FTouch touch)
    {
        if (sprite.textureRect.CloneWithExpansion(10f).Contains(sprite.GlobalToLocal(touch.position)) && SignalRelease != null)
        {
            SignalRelease(this);
        }
    }

    public void HandleSingleTouchCanceled(FTouch touch)
    {
    }
}

// Add-on for Futile that draws lines; here it keeps the points and draws nothing.
public class FDrawingSprite : FSprite
{
    public Color lineColor;
    public float lineThickness;
    public System.Collections.Generic.List<Vector2> points = new System.Collections.Generic.List<Vector2>();

    public FDrawingSprite(string elementName) : base(elementName)
    {
    }

    public void SetLineColor(Color c) { lineColor = c; }
    public void SetLineThickness(float t) { lineThickness = t; }
    public void SetLineCapStyle(FTDrawingCapStyle s) { }
    public void SetLineJointStyle(FTDrawingJointStyle s) { }
    public void MoveTo(float x, float y) { points.Add(new Vector2(x, y)); }
    public void LineTo(float x, float y) { points.Add(new Vector2(x, y)); }
    public void Flush() { }
}

public class FDrawingQuad
{
}

public enum FTDrawingCapStyle
{
    NONE, SQUARE, ROUND
}

public enum FTDrawingJointStyle
{
    BEVEL, MITER, ROUND
}
