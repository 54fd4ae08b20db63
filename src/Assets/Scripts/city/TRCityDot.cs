/*
 * Draws the map marker for one city: a dot sprite and a name label, each created lazily and
 * removed on request. updateCity refreshes their alpha, sprite and scale from the city's state. It
 * also sets the label's alpha whenever the dot exists, so addLbl should run along with addImg.
 * cityClicked hit-tests a touch against the dot and fires SignalSelect.
 */
using UnityEngine;

public class TRCityDot : FContainer
{
    private FSprite _img;
    
    // --- im debating making City::Position
    public Vector2 position;
    
    public Vector2 lblPosition;
    
    public string cityName;
    private FLabel _cityLbl;
    
    public System.Action SignalSelect;
    
    // CONSTRUCT
    //-----------
    public TRCityDot(string _cityName, Vector2 _position, Vector2 _lblPosition)
    {
        cityName = _cityName;
        position = _position;
        lblPosition = _lblPosition;
    }
    
    
    
    // add image
    //-----------
    public void addImg(TRCity city)
    {
      if (_img == null) {
          // The mission dot appears when the player is above level 1, this is the event city, and
          // no event goals have been hit yet; updateCity uses the same rule.
          _img = new FSprite( (TRPlayer.level>1 && TREvents.eventCityId==city.cityID && TREvents.GoalsHit()==0) ? "missiondot" : "citydot" );
          if (!city.unlocked) {
            _img.alpha = .5f;
          }
          
          _img.x = position.x;
          _img.y = position.y;
          // Drawn larger while the city has layover jobs.
          _img.scale = (city.layovers.Count > 0 ? 1.5f : 1);
          
          TRGame.Log(_img.height);
          AddChild(_img);
      }
    }
    public void remImg()
    {
        if (_img != null) {
          RemoveChild(_img);
          _img = null;
        }
    }
    
    // TAP DETECTION
    //-----------
    public Rect GlobalRect() {
      // Rect around city
      //---------
      return _img.GlobalRect();
    }
    
    // ADD LABEL FOR CITY
    //-----------
    public void addLbl(TRCity city)
    {
      if (_cityLbl == null) {
          _cityLbl = new FLabel( "silkscreen", city.name );
          _cityLbl.anchorX = _cityLbl.anchorY = 0;
          _cityLbl.x = lblPosition.x-3;
          _cityLbl.y = lblPosition.y-3;
          if (!city.unlocked) {
            _cityLbl.alpha = .5f;
          }
          AddChild(_cityLbl);
      }
    }
    
    public void remLbl()
    {
        if (_cityLbl != null) {
          RemoveChild(_cityLbl);
          _cityLbl = null;
        }
    }
    
    // ADJUST RELATIVE TO SCALE OF MAP
    //-----------
    public void setScale(float newScale)
    {
      // Only moves the container by the half screen size divided by the scale; with halfWidth 480
      // and scale 2, x is -240. The scale itself is not applied here.
      x = (-Futile.screen.halfWidth)*(1/newScale);
      y = (-Futile.screen.halfHeight)*(1/newScale);
    }
    
    public void updateCity(TRCity city)
    {
      if (_img == null) {
        return;
      }
      if (!city.unlocked) {
        _img.alpha = .5f;
        _cityLbl.alpha = .5f;
      }
      else {
        _img.alpha = 1f;
        _cityLbl.alpha = 1f;
      }
      
      _img.SetElementByName( (TRPlayer.level>1 && TREvents.eventCityId==city.cityID && TREvents.GoalsHit()==0) ? "missiondot" : "citydot" );
      _img.scale = (city.layovers.Count > 0 ? 1.5f : 1);
      
    }
    
    // Check collision with Dot
    public bool cityClicked(FTouch tp, float zLvl) {
      Vector2 local = _img.GlobalToLocal(tp.position);
      // The hit box is the dot's texture rect grown by 10 - 5*zLvl: 10 at zLvl 0, 5 at zLvl 1, 0
      // at zLvl 2. _img must exist.
      if (_img.textureRect.CloneWithExpansion(10f-5f*zLvl).Contains(local)) {
        if (SignalSelect != null) {
          SignalSelect();
        }
        
        return true;
      }
      return false;
    }
    
    // PULSE
    public void pulse(bool shouldPulse = true) {
      if (_cityLbl == null) { return; }
      if (shouldPulse) {
        _cityLbl.color = Color.yellow;
      }
      else {
        _cityLbl.color = Color.white;
      }
    }
    /// <summary>
    /// Resets the label colour so a pulsing highlight does not remain when the dot is shown again.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
      pulse(false);
      base.HandleRemovedFromStage();
    }
}
