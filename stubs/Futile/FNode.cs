// Stand-in for Futile (2D framework on Unity): the scene graph. Nodes with
// position, scale, rotation (degrees, clockwise), alpha and visibility; containers
// and stages that tell nodes when they join or leave a stage, as Futile does.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNode
{
    public object data;
    protected float _x, _y, _scaleX = 1f, _scaleY = 1f, _rotation, _alpha = 1f;
    protected bool _isVisible = true;
    protected bool _isOnStage;
    internal FContainer _container;
    internal FStage _stage;

    public virtual float x { get { return _x; } set { _x = value; } }
    public virtual float y { get { return _y; } set { _y = value; } }
    public virtual float scaleX { get { return _scaleX; } set { _scaleX = value; } }
    public virtual float scaleY { get { return _scaleY; } set { _scaleY = value; } }
    public virtual float scale { get { return _scaleX; } set { _scaleX = _scaleY = value; } }
    public virtual float rotation { get { return _rotation; } set { _rotation = value; } }
    public virtual float alpha { get { return _alpha; } set { _alpha = value < 0 ? 0 : (value > 1 ? 1 : value); } }
    public virtual bool isVisible { get { return _isVisible; } set { _isVisible = value; } }

    public FContainer container { get { return _container; } }

    public void SetPosition(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public void SetPosition(Vector2 p)
    {
        SetPosition(p.x, p.y);
    }

    public Vector2 GetPosition()
    {
        return new Vector2(x, y);
    }

    public virtual void HandleAddedToStage()
    {
        _isOnStage = true;
    }

    public virtual void HandleRemovedFromStage()
    {
        _isOnStage = false;
    }

    // from this node's space to its container's
    Vector2 ToParent(Vector2 p)
    {
        float r = -_rotation * Mathf.PI / 180f;
        float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
        float px = p.x * _scaleX, py = p.y * _scaleY;
        return new Vector2(px * cos - py * sin + _x, px * sin + py * cos + _y);
    }

    /// <summary>
    /// A zero scale gives 0 on that axis here, while Futile inverts its matrix and would divide by
    /// zero for the same node.
    /// </summary>
    Vector2 FromParent(Vector2 p)
    {
        float r = _rotation * Mathf.PI / 180f;
        float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
        float dx = p.x - _x, dy = p.y - _y;
        float rx = dx * cos - dy * sin, ry = dx * sin + dy * cos;
        return new Vector2(_scaleX == 0 ? 0 : rx / _scaleX, _scaleY == 0 ? 0 : ry / _scaleY);
    }

    public Vector2 LocalToGlobal(Vector2 p)
    {
        for (FNode n = this; n != null; n = n._container)
        {
            p = n.ToParent(p);
        }
        return p;
    }

    public Vector2 GlobalToLocal(Vector2 p)
    {
        List<FNode> chain = new List<FNode>();
        for (FNode n = this; n != null; n = n._container)
        {
            chain.Insert(0, n);
        }
        foreach (FNode n in chain)
        {
            p = n.FromParent(p);
        }
        return p;
    }

    // screen pixels (origin bottom left) to local points
    public Vector2 ScreenToLocal(Vector2 p)
    {
        return GlobalToLocal(new Vector2(p.x * Futile.displayScaleInverse - Futile.screen.halfWidth, p.y * Futile.displayScaleInverse - Futile.screen.halfHeight));
    }

    public Vector2 GetLocalTouchPosition(FTouch t)
    {
        return GlobalToLocal(t.position);
    }

    // alpha of this node times its containers', 0 when any of them is hidden
    public float concatenatedAlpha
    {
        get
        {
            float a = 1f;
            for (FNode n = this; n != null; n = n._container)
            {
                a *= n._isVisible ? n._alpha : 0f;
            }
            return a;
        }
    }
}

public class FContainer : FNode
{
    protected List<FNode> _childNodes = new List<FNode>();

    public void AddChild(FNode node)
    {
        int index = _childNodes.IndexOf(node);
        if (index == -1)
        {
            AddChildAtIndex(node, _childNodes.Count);
        }
        else if (index != _childNodes.Count - 1)
        {
            _childNodes.RemoveAt(index);
            _childNodes.Add(node);
        }
    }

    public void AddChildAtIndex(FNode node, int newIndex)
    {
        int index = _childNodes.IndexOf(node);
        if (newIndex > _childNodes.Count) newIndex = _childNodes.Count;
        if (index == newIndex) return;
        if (index == -1)
        {
            if (node._container != null) node._container.RemoveChild(node);
            node._container = this;
            _childNodes.Insert(newIndex, node);
            if (_isOnStage)
            {
                node._stage = _stage;
                node.HandleAddedToStage();
            }
        }
        else
        {
            _childNodes.RemoveAt(index);
            if (index < newIndex) newIndex--;
            _childNodes.Insert(newIndex, node);
        }
    }

    public void RemoveChild(FNode node)
    {
        if (node._container != this) return;
        node._container = null;
        if (_isOnStage) node.HandleRemovedFromStage();
        node._stage = null;
        _childNodes.Remove(node);
    }

    public void RemoveAllChildren()
    {
        foreach (FNode n in _childNodes.ToArray())
        {
            RemoveChild(n);
        }
    }

    public FNode GetChildAt(int i)
    {
        return _childNodes[i];
    }

    public int GetChildCount()
    {
        return _childNodes.Count;
    }

    internal List<FNode> children { get { return _childNodes; } }

    public override void HandleAddedToStage()
    {
        if (_isOnStage) return;
        base.HandleAddedToStage();
        foreach (FNode n in _childNodes.ToArray())
        {
            n._stage = _stage;
            n.HandleAddedToStage();
        }
    }

    public override void HandleRemovedFromStage()
    {
        if (!_isOnStage) return;
        base.HandleRemovedFromStage();
        foreach (FNode n in _childNodes.ToArray())
        {
            n.HandleRemovedFromStage();
            n._stage = null;
        }
    }
}

public class FStage : FContainer
{
    public string name;

    public FStage(string name)
    {
        this.name = name;
        _stage = this;
    }
}
