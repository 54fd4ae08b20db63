// Stand-in for GoKit (tween library): linear tweens of float properties and tween
// chains, driven each frame by a hidden behaviour in the Unity player.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum EaseType
{
    Linear
}

public enum LoopType
{
    RestartFromBeginning, PingPong
}

public enum DuplicatePropertyRuleType
{
    None, DontAddCurrentProperty, RemoveRunningProperty
}

public static class Go
{
    public static EaseType defaultEaseType = EaseType.Linear;
    public static DuplicatePropertyRuleType duplicatePropertyRule = DuplicatePropertyRuleType.None;
    internal static List<AbstractTween> running = new List<AbstractTween>();
    static Driver _driver;

    class Driver : MonoBehaviour
    {
        private void Update()
        {
            foreach (AbstractTween t in running.ToArray())
            {
                if (t.isRunning) t.Step(Time.deltaTime);
            }
        }
    }

    public static Tween to(object target, float duration, TweenConfig config)
    {
        Tween t = new Tween(target, duration, config);
        t.play();
        return t;
    }

    internal static void Add(AbstractTween t)
    {
        if (_driver == null || !UnityPlayer.Has(_driver))
        {
            running.ForEach(old => old.isRunning = false);
            running.Clear();
            _driver = new GameObject("GoKit").AddComponent<Driver>();
        }
        if (!running.Contains(t)) running.Add(t);
    }
}

internal class TweenProp
{
    internal string name;
    internal float value, start, end;
    internal bool relative;
    internal MemberInfo member;

    internal TweenProp Copy()
    {
        return (TweenProp)MemberwiseClone();
    }

    internal float Get(object o)
    {
        PropertyInfo p = member as PropertyInfo;
        return (float)(p != null ? p.GetValue(o) : ((FieldInfo)member).GetValue(o));
    }

    internal void Set(object o, float v)
    {
        PropertyInfo p = member as PropertyInfo;
        if (p != null) p.SetValue(o, v);
        else ((FieldInfo)member).SetValue(o, v);
    }
}

public class TweenConfig
{
    internal List<TweenProp> props = new List<TweenProp>();
    internal float delay;
    internal Action<AbstractTween> handler;

    public TweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        props.Add(new TweenProp { name = propertyName, value = endValue, relative = isRelative });
        return this;
    }

    public TweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public TweenConfig onComplete(Action<AbstractTween> a)
    {
        handler = a;
        return this;
    }
}

public abstract class AbstractTween
{
    internal bool isRunning;
    internal bool inChain;
    bool _destroyed;
    Action<AbstractTween> _handler;

    public void play()
    {
        if (_destroyed || inChain) return;
        Go.Add(this);
        isRunning = true;
        OnPlay();
    }

    public void restart(bool skipDelay = true)
    {
        Reset(skipDelay, false);
        play();
    }

    public virtual void complete()
    {
        End();
        Finish();
    }

    public virtual void destroy()
    {
        _destroyed = true;
        Stop();
    }

    public AbstractTween setOnCompleteHandler(Action<AbstractTween> a)
    {
        _handler = a;
        return this;
    }

    internal void Stop()
    {
        isRunning = false;
        Go.running.Remove(this);
    }

    internal void Step(float dt)
    {
        if (Advance(dt) >= 0) Finish();
    }

    void Finish()
    {
        Stop();
        Fire();
    }

    internal virtual void Fire()
    {
        _handler?.Invoke(this);
    }

    internal virtual void OnPlay()
    {
    }

    internal abstract void Reset(bool skipDelay, bool backwards);

    // Moves on by dt seconds; returns the time left over once finished, else -1.
    internal abstract float Advance(float dt);

    // Sets the end values at once.
    internal abstract void End();
}

public class Tween : AbstractTween
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    object _target;
    float _duration, _delay, _wait, _elapsed;
    bool _init, _back;
    List<TweenProp> _props = new List<TweenProp>();
    Action<AbstractTween> _onComplete, _configHandler;

    public Tween(object target, float duration, TweenConfig config, Action<AbstractTween> onComplete = null)
    {
        _target = target;
        _duration = duration;
        _onComplete = onComplete;
        _delay = _wait = config.delay;
        _configHandler = config.handler;
        foreach (TweenProp p in config.props)
        {
            TweenProp c = p.Copy();
            c.member = target == null ? null : Find(target.GetType(), c.name);
            _props.Add(c);
        }
    }

    static MemberInfo Find(Type t, string name)
    {
        for (Type s = t; s != null; s = s.BaseType)
        {
            PropertyInfo p = s.GetProperty(name, Flags);
            FieldInfo f = s.GetField(name, Flags);
            if (p != null && p.PropertyType == typeof(float)) return p;
            if (f != null && f.FieldType == typeof(float)) return f;
        }
        throw new ArgumentException("GoKit: " + t.Name + " has no float property " + name);
    }

    void Init()
    {
        if (_init || _target == null) return;
        _init = true;
        foreach (TweenProp p in _props)
        {
            p.start = p.Get(_target);
            p.end = p.relative ? p.start + p.value : p.value;
        }
    }

    void Apply(float f)
    {
        if (_target == null) return;
        foreach (TweenProp p in _props)
        {
            // Progress is always mapped linearly here, and defaultEaseType is never read, whereas
            // GoKit shapes progress with the tween's ease curve.
            p.Set(_target, f >= 1 ? p.end : f <= 0 ? p.start : p.start + (p.end - p.start) * f);
        }
    }

    internal override void Reset(bool skipDelay, bool backwards)
    {
        _elapsed = 0;
        _wait = skipDelay ? 0 : _delay;
        _back = backwards;
    }

    internal override float Advance(float dt)
    {
        if (_wait > 0)
        {
            _wait -= dt;
            if (_wait > 1e-5f) return -1;
            dt = -_wait;
            _wait = 0;
        }
        Init();
        _elapsed += dt;
        bool done = _elapsed >= _duration - 1e-5f;
        float f = done ? 1 : _elapsed / _duration;
        Apply(_back ? 1 - f : f);
        return done ? Math.Max(_elapsed - _duration, 0) : -1;
    }

    internal override void End()
    {
        Init();
        Apply(1);
    }

    internal override void Fire()
    {
        _onComplete?.Invoke(this);
        _configHandler?.Invoke(this);
        base.Fire();
    }

    // RemoveRunningProperty: other running tweens on the target give up these properties.
    internal override void OnPlay()
    {
        // Only RemoveRunningProperty is acted on in this stub, so DontAddCurrentProperty behaves
        // like None; GoKit instead drops the duplicate property from the new tween.
        if (Go.duplicatePropertyRule != DuplicatePropertyRuleType.RemoveRunningProperty || _target == null) return;
        foreach (AbstractTween a in Go.running.ToArray())
        {
            Tween o = a as Tween;
            if (o != null && o != this && o._target == _target && o._props.RemoveAll(p => _props.Exists(q => q.name == p.name)) > 0 && o._props.Count == 0)
            {
                o.Stop();
            }
        }
    }
}

public class TweenChain : AbstractTween
{
    List<AbstractTween> _items = new List<AbstractTween>();
    int _iterations = 1, _pass, _index;
    LoopType _loop;
    bool _childStarted;

    public TweenChain append(AbstractTween t)
    {
        t.Stop();
        t.inChain = true;
        _items.Add(t);
        return this;
    }

    public TweenChain setIterations(int iterations, LoopType loopType)
    {
        _iterations = iterations;
        _loop = loopType;
        return this;
    }

    internal override void Reset(bool skipDelay, bool backwards)
    {
        _pass = 0;
        _index = 0;
        _childStarted = false;
    }

    internal override float Advance(float dt)
    {
        // Bounded, so that zero-length children cannot loop forever in one frame.
        for (int n = 0; n <= 2 * _items.Count + 1; n++)
        {
            if (_items.Count == 0) return dt;
            bool back = _loop == LoopType.PingPong && _pass % 2 == 1;
            AbstractTween c = _items[back ? _items.Count - 1 - _index : _index];
            if (!_childStarted)
            {
                c.Reset(false, back);
                _childStarted = true;
            }
            dt = c.Advance(dt);
            if (dt < 0) return -1;
            _childStarted = false;
            c.Fire();
            if (++_index == _items.Count)
            {
                _index = 0;
                if (++_pass == _iterations) return dt;
            }
        }
        return -1;
    }

    internal override void End()
    {
        foreach (AbstractTween c in _items)
        {
            c.End();
        }
    }
}
