/*
 * Stacks items from the top down in the band between marginTop below the screen's top and
 * marginBottom above its bottom. Vertical drags scroll them, and any item wholly outside the band
 * is hidden. While on stage the list takes single touches and per-frame updates. A touch that
 * moves under 5 units in total and lifts before half a second raises SignalItemTap with the point
 * in the item's coordinates; one held still past half a second raises SignalItemHold once. Every
 * add, remove, margin change and drag re-runs Layout, which also clamps the scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A vertical list that scrolls by dragging. Every item is drawn when it is added.
public class TRList : FContainer, FSingleTouchableInterface
{
    public event Action<TRListItem, Vector2> SignalItemTap;
    public event Action<TRListItem> SignalItemHold;

    List<TRListItem> _items = new List<TRListItem>();
    float _marginTop, _marginBottom, _scroll;
    bool _touching, _held;
    float _dragLength, _touchTime;
    Vector2 _touchPos;

    public float marginTop { get { return _marginTop; } set { _marginTop = value; Layout(); } }
    public float marginBottom { get { return _marginBottom; } set { _marginBottom = value; Layout(); } }

    public void addItem(TRListItem item)
    {
        _items.Add(item);
        AddChild(item);
        item.drawItem();
        Layout();
    }

    public void removeItem(TRListItem item)
    {
        _items.Remove(item);
        RemoveChild(item);
        Layout();
    }

    public TRListItem itemAtIndex(int i)
    {
        return _items[i];
    }

    public int itemCount()
    {
        return _items.Count;
    }

    float Top { get { return Futile.screen.halfHeight - _marginTop; } }
    float Bottom { get { return -Futile.screen.halfHeight + _marginBottom; } }

    void Layout()
    {
        float content = 0;
        foreach (TRListItem item in _items) content += item.itemRect.height;
        // Clamps the scroll to the range from 0 to content height minus band height; the outer Max
        // keeps a list shorter than the band at 0. Example: a 300-unit band with 500 units of
        // items allows 0 to 200.
        _scroll = Mathf.Max(0, Mathf.Min(_scroll, content - (Top - Bottom)));
        float top = Top + _scroll;
        foreach (TRListItem item in _items)
        {
            float h = item.itemRect.height;
            item.y = top - h / 2;
            // Shown when any part overlaps the band: its bottom edge is below Top and its top edge
            // is above Bottom.
            item.isVisible = top - h < Top && top > Bottom;
            top -= h;
        }
    }

    TRListItem ItemAt(Vector2 pos)
    {
        foreach (TRListItem item in _items)
        {
            // The first visible item whose rect holds the point wins; hidden items never receive
            // taps or holds.
            if (item.isVisible && item.itemRect.Contains(item.GlobalToLocal(pos))) return item;
        }
        return null;
    }

    public override void HandleAddedToStage()
    {
        Futile.touchManager.AddSingleTouchTarget(this);
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.touchManager.RemoveSingleTouchTarget(this);
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }

    // a touch held still on an item for half a second
    void HandleUpdate()
    {
        // The touch must also be still, under 5 units of drag; _held makes the hold fire only once
        // per touch.
        if (_touching && !_held && _dragLength < 5 && Time.time - _touchTime > 0.5f)
        {
            _held = true;
            TRListItem item = ItemAt(_touchPos);
            if (item != null && SignalItemHold != null) SignalItemHold(item);
        }
    }

    public bool HandleSingleTouchBegan(FTouch touch)
    {
        // Returning false leaves touches outside the band, or on a hidden list, to other targets.
        if (!isVisible || touch.position.y > Top || touch.position.y < Bottom) return false;
        foreach (TRListItem item in _items)
        {
            Vector2 p = item.GlobalToLocal(touch.position);
            // Only the items' horizontal span is checked here; the vertical band was checked
            // above.
            if (p.x >= item.itemRect.x && p.x < item.itemRect.xMax)
            {
                _touching = true;
                _held = false;
                _dragLength = 0;
                _touchTime = Time.time;
                _touchPos = touch.position;
                return true;
            }
        }
        return false;
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {
        float dy = touch.position.y - _touchPos.y;
        // Adds the distance as an absolute value, so dragging back and forth still counts toward
        // the 5-unit tap limit.
        _dragLength += Mathf.Abs(dy);
        // Dragging up (positive dy) raises _scroll, which moves the content up with the finger.
        _scroll += dy;
        _touchPos = touch.position;
        Layout();
    }

    public void HandleSingleTouchEnded(FTouch touch)
    {
        _touching = false;
        // A drag, or a hold that has already fired, cancels the tap.
        if (_dragLength >= 5 || _held) return;
        TRListItem item = ItemAt(touch.position);
        if (item != null && SignalItemTap != null) SignalItemTap(item, item.GlobalToLocal(touch.position));
    }

    public void HandleSingleTouchCanceled(FTouch touch)
    {
        _touching = false;
    }
}
