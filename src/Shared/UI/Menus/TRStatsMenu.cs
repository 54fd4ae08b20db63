/*
 * Builds a full-screen stats page entirely in the constructor: a black backdrop, a flipped header
 * bar showing the player's level, a graph of daily stats, and six counters in two columns. Each
 * counter is a header label plus a green value label placed just right of it. Rows stack downward,
 * each placed relative to the one above. Values are read once, when the menu is built.
 */
using UnityEngine;
using System.Collections.Generic;


public class TRStatsMenu : TRMenu
{
    public TRStatsMenu (Dictionary<string, object> args) : base(args)
    {
        // At twice the screen size, the centred backdrop covers the screen with margin on every
        // side.
        FSprite _block = new FSprite("white_pixel");
        _block.width = Futile.screen.width * 2;
        _block.height = Futile.screen.height * 2;
        _block.color = Color.black;
        AddChild(_block);
        
        FSliceSprite _pageHeader = new FSliceSprite("menu_bar", Futile.screen.width, 14, 0, 2, 0, 2);
        // Centres the bar half its height below the screen top, so its top edge sits on the edge;
        // with height 14 that is halfHeight - 7.
        _pageHeader.y = Futile.screen.halfHeight - (_pageHeader.height / 2);
        // Flipping a centred sprite leaves its position unchanged, so the y computed above still
        // holds.
        _pageHeader.scaleY *= -1;
        AddChild(_pageHeader);

        FLabel _title = new FLabel("silkscreen", "Pocket Trains Level " + TRPlayer.level);
        _title.y = _pageHeader.y;
        _title.color = new Color(.27058824f, .21960784f, .13333334f);
        AddChild (_title);

        TRStatsGraph _graph = new TRStatsGraph(TRStats.daily);
        AddChild(_graph);

        FLabel _rail_header = new FLabel("silkscreen", "Railroads");
        // Centre = left screen edge + half text width + 10, which puts the label's left edge 10
        // units in from the screen's left side.
        _rail_header.x = -Futile.screen.halfWidth + _rail_header.textRect.width/2 + 10;
        _rail_header.y = _pageHeader.y - (_rail_header.textRect.height / 2) - 10;
        AddChild(_rail_header);

        // "n0" gives a whole number with group separators, e.g. 12345 becomes "12,345" in an en-US
        // culture.
        FLabel _rail = new FLabel("silkscreen", TRPlayer.trains.Count.ToString("n0"));
        _rail.y = _rail_header.y;
        // With anchorX 0, x marks the left edge, so longer numbers grow rightward instead of
        // overlapping the header.
        _rail.anchorX = 0;
        // Header centre plus half its width is its right edge; the value starts 6 units past it.
        _rail.x = _rail_header.x + _rail_header.textRect.width/2 + 6;
        _rail.color = Color.green;
        AddChild(_rail);
        
        FLabel _miles_header = new FLabel("silkscreen", "Miles");
        _miles_header.x = -Futile.screen.halfWidth + _miles_header.textRect.width / 2 + 10;
        // Each row sits half its own height plus 6 below the centre of the row above.
        _miles_header.y = _rail_header.y - (_miles_header.textRect.height / 2) - 6;
        AddChild(_miles_header);

        FLabel _miles = new FLabel("silkscreen", TRStats.miles.ToString("n0"));
        _miles.y = _miles_header.y;
        _miles.anchorX = 0;
        _miles.x = _miles_header.x + _miles_header.textRect.width / 2 + 6;
        _miles.color = Color.green;
        AddChild(_miles);
        
        FLabel _cars_header = new FLabel("silkscreen", "Cars");
        _cars_header.x = -Futile.screen.halfWidth + _cars_header.textRect.width / 2 + 10;
        _cars_header.y = _miles_header.y - (_cars_header.textRect.height / 2) - 6;
        AddChild(_cars_header);

        FLabel _cars = new FLabel("silkscreen", TRStats.cars.ToString("n0"));
        _cars.y = _cars_header.y;
        _cars.anchorX = 0;
        _cars.x = _cars_header.x + _cars_header.textRect.width / 2 + 6;
        _cars.color = Color.green;
        AddChild(_cars);
        
        FLabel _crates_header = new FLabel("silkscreen", "Crates");
        // The right column uses the same rule as the left, but its left edge is 30 units right of
        // screen centre.
        _crates_header.x = (_crates_header.textRect.width / 2) + 30;
        _crates_header.y = _rail_header.y;
        AddChild(_crates_header);

        FLabel _crates = new FLabel("silkscreen", TRStats.crates.ToString("n0"));
        _crates.y = _crates_header.y;
        _crates.anchorX = 0;
        _crates.x = _crates_header.x + _crates_header.textRect.width / 2 + 6;
        _crates.color = Color.green;
        AddChild(_crates);

        FLabel _bux_header = new FLabel("silkscreen", "Bux");
        _bux_header.x = (_bux_header.textRect.width / 2) + 30;
        _bux_header.y = _crates_header.y - (_bux_header.textRect.height / 2) - 6;
        AddChild(_bux_header);

        FLabel _bux = new FLabel("silkscreen", TRStats.bux.ToString("n0"));
        _bux.y = _bux_header.y;
        _bux.anchorX = 0;
        _bux.x = _bux_header.x + _bux_header.textRect.width / 2 + 6;
        _bux.color = Color.green;
        AddChild(_bux);

        FLabel _event_header = new FLabel("silkscreen", "Events");
        _event_header.x = (_event_header.textRect.width / 2) + 30;
        // Events is the last row, stacked under Bux with the same 6-unit spacing.
        _event_header.y = _bux_header.y - (_event_header.textRect.height / 2) - 6;
        AddChild(_event_header);

        FLabel _event = new FLabel("silkscreen", TRStats.events.ToString("n0"));
        _event.y = _event_header.y;
        _event.anchorX = 0;
        _event.x = _event_header.x + _event_header.textRect.width / 2 + 6;
        _event.color = Color.green;
        AddChild(_event);
    }
}
