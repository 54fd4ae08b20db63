/*
 * Builds one train car on screen for a job. It draws wheels and a body sprite picked by job type,
 * and for passenger jobs ("p") it creates a repeatable set of passengers from the job's passenger
 * seed plus the car's offset. It can show two overlays: a job-info panel that is built once and
 * then only shown or hidden, and a destination and fare label group that is added and removed as a
 * whole. addImg must run before showInfo, addLbl, addPassengers or HandleUpdate, because they all
 * read the wheels and body sprites. While the car is on stage it listens to the per-frame update
 * signal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TRCar : FContainer
{
   public FSprite img;
   public FSprite wheels;
   public static int numCars = 100;
   
   /// <summary>
   /// Lifts the body above the wheels' bottom edge, since both sprites are anchored at the bottom.
   /// </summary>
   private float wheelHeight = 16;
   
   public FSprite _fareSprite;
   
   public FSliceSprite _lblBg;
   
   public TRJobInfo carInfo;
   
   public List<NBBitizen> passengers = new List<NBBitizen>();
   public static int maxPassengers = 3;
   
   //--------------------------------
   private FLabel _destLbl;
   private FLabel _fareAmt;

   /// <summary>
   /// Added to the job's passenger seed, so cars of the same job get different but repeatable
   /// passengers; for example, seed 1000 with offset 2 gives seed 1002.
   /// </summary>
   private int carNum;
   /// <summary>
   /// Only stores data; no sprites or passengers exist until addImg is called.
   /// </summary>
   public TRCar(TRJobInfo _carInfo,int offset=0)
   {
      carInfo = _carInfo;
      carNum = offset;
   }
   
   public void addImg()
   {
      // The wheels are anchored at the bottom right, so they reach left from x = 0; the body is
      // then centred over them at minus half the wheel width (wheels 100 wide puts the body centre
      // at -50).
      wheels = new FSprite("car_wheels");
      wheels.anchorY = 0;
      wheels.anchorX = 1;
      TRGame.Log("Loading carID:"+carInfo.carID+" IMG:"+carInfo.imgName);
      if (carInfo.jobType == TRJobType.Crate)
      {
          img = new FSprite("jobcar_crate");
      }
      else if(carInfo.jobType == TRJobType.SpecialCrate)
      {
          img = new FSprite("event_crate");
      }
      else
      {
          img = new FSprite(carInfo.imgName);
      }
      img.anchorY = 0;
      img.anchorX = 0.5f;
      img.x = -wheels.width/2;
      img.y += wheelHeight;
      
      AddChild(wheels);
      AddChild(img);
      
      // Only "p" jobs get passengers; crate jobs have their type set to "c" when their job info
      // loads.
      if (carInfo.type == "p") {
        // Seeded Random, so the same job and offset rebuild the same passengers each time the car
        // is drawn.
        System.Random r = new System.Random(carInfo.passSeed + carNum);
        // Next() is never negative, so the modulo gives 0 to 2 and the count is 1 to 3.
        int pCount = 1+(r.Next() % maxPassengers);
        for (int i = 0; i < pCount;i++) {
            
            // E V E N T --------------
            string costume = null;
            TREventInfo currentEvent = TREvents.CurrentEvent();
            // The event costume applies when this car is the event's job car and the event city is
            // the right end of the trip: the end city for incoming event jobs, the start city
            // otherwise.
            if (carInfo.carID == currentEvent.jobcar &&
                ((currentEvent.jobsIn && carInfo.endCityID==TREvents.eventCityId)||
                (!currentEvent.jobsIn && carInfo.startCityID==TREvents.eventCityId))) {
                    costume = currentEvent.costume;
            }
            else {
                // RANDOM NON EVENT CHARACTER
                costume = (r.Next()%16==0) ? NBCostumeTable.instance().randomCostume().name : null;
            }
            NBBitizen biz = new NBBitizen(r.Next(),0,costume);
            passengers.Add(biz);
        }
      }
   }
   
   
   /// <summary>
   /// Built on the first showInfo call and reused after that; hideInfo only hides it.
   /// </summary>
   private FContainer _infoCont;
   
   public bool showingInfo;

   // Ui
   // --------
   public void toggleInfo() {
      TRGame.Log("toggleInfo, _infoCont:"+_infoCont+(_infoCont==null?string.Empty:" _infoCont.isVisible:"+_infoCont.isVisible));
      // A panel that was never built counts as hidden, so the first toggle builds and shows it.
      if (_infoCont == null || !_infoCont.isVisible) {
          showInfo();
      }
      else {
          hideInfo();
      }
   }
   
   // Shows the job info of the car
   public void showInfo() {
      showingInfo = true;
      
      if (_infoCont == null) {
          _infoCont = new FContainer();
          
          // Cancels out a mirrored parent (negative scaleX) so the panel text still reads the
          // right way.
          _infoCont.scaleX = ((container.scaleX < 0) ? -1 : 1);
          _infoCont.x = -(wheels.width/2);
          _infoCont.y = 78;
          AddChild(_infoCont);
          
          FSprite bg = new FSprite( "jobinfo" );
          _infoCont.AddChild(bg);
          
          TRJobInfo info = carInfo;
          TRTrainInfo tInfo = ((TRTrain)container).trainInfo;
          
          FLabel lbl = new FLabel("silkscreen",info.name);
          if (TREvents.IsEventJob(info)) {
             lbl.color = TREvents.eColor;
          }
          else if (info.jobType == TRJobType.VIP) {
            // Brightness grows with the value modifier: 4 gives full green, 3 gives 0.85, 2 gives
            // 0.7. Standard jobs use the same formula in grey.
            lbl.color = new Color(0,1f-(4-info.valueModifier)*0.15f,0);
          }
          else if (info.jobType == TRJobType.Crate) {
            lbl.color = Color.yellow;
          }
          else {
            float clr = 1f-(4-info.valueModifier)*0.15f;
            lbl.color = new Color(clr,clr,clr);
          }
          lbl.anchorX = 0;
          lbl.x = -(bg.width/2)+8;
          lbl.y = 11.5f;
          _infoCont.AddChild(lbl);
          
          FLabel destLbl = new FLabel("silkscreen",(""+TRCities.cityWithID(info.endCityID).name));
          // The destination is drawn in the train's colour when the end city lies on this train's
          // track.
          destLbl.color = ((tInfo!=null && TRTracks.cityOnRRTrack(info.endCityID,tInfo.trainID)) ? tInfo.trainColor : Color.white);
          destLbl.anchorX = 0;
          destLbl.anchorY = 0;
          destLbl.x = lbl.x;
          destLbl.y = lbl.y-12.5f;
          _infoCont.AddChild(destLbl);
          
          FSprite fareSprite = new FSprite(info.jobType==TRJobType.VIP ? "bux_single" : "coin");
          fareSprite.anchorX = 0;
          fareSprite.anchorY = 0.5f;
          fareSprite.y = destLbl.y-12+fareSprite.height + (info.jobType==TRJobType.VIP ? 2 : 0);
          fareSprite.x = destLbl.x+12;
          _infoCont.AddChild(fareSprite);
          // One extra icon for each step of the modifier above 1, each shifted 3 units further
          // left; a modifier of 3 adds icons at -3 and -6.
          for(int i = 0; i < info.valueModifier-1;i++) {
              FSprite fareSprite2 = new FSprite(info.jobType==TRJobType.VIP ? "bux_single" : "coin");
              fareSprite2.SetAnchor(fareSprite.anchorX,fareSprite.anchorY);
              fareSprite2.SetPosition(fareSprite.x-((i+1)*3),fareSprite.y);
              _infoCont.AddChild(fareSprite2);
          }
          
          // Shows the per-car share of the job reward, rounded down and formatted with thousands
          // separators.
          FLabel fareAmt = new FLabel("silkscreen", (Mathf.FloorToInt(TRUtils.jobReward(info)/info.numCars).ToString("N0")));
          fareAmt.color = info.jobType==TRJobType.VIP ? Color.green : Color.white;
          // Crate jobs show no fare, so both the coin and the amount are hidden.
          if (info.jobType == TRJobType.Crate) {
              fareAmt.isVisible = false;
              fareSprite.isVisible = false;
          }
          fareAmt.anchorX = 0;
          fareAmt.anchorY = 0;
          fareAmt.x = fareSprite.x+fareSprite.width;
          fareAmt.y = destLbl.y-8;
          _infoCont.AddChild(fareAmt);
      }
      _infoCont.isVisible = true;
      
   }
   public void hideInfo() {
      showingInfo = false;
      if (_infoCont != null) {
        _infoCont.isVisible = false;
      }
   }
   
   
   /// <summary>
   /// Drops both sprites; addImg must run again before any method that reads wheels or img.
   /// </summary>
   public void remImg()
   {
      RemoveChild(wheels);
      wheels = null;
      RemoveChild(img);
      img = null;
   }
   
   // Top Left Overlay
   //-------------------------
   public void addLbl(bool below=true)
   {
        // The label group is built only once; remLbl clears _destLbl, which lets it be built
        // again.
        if (_destLbl != null) { 
          return;
        }
        // The small overlay has a background that is pushed down when its top would pass the top
        // of the screen, keeping it 4 units inside the edge.
        if (!below)
        {
            _lblBg = new FSliceSprite("car_focus_stats_bg",wheels.width/2,35,0,3f,0,3);
            _lblBg.x = img.x;
            _lblBg.y = 80;
            
            Vector2 vec = ScreenToLocal(GetPosition());
            TRGame.Log(vec);
            TRGame.Log(Futile.screen.halfHeight);
            if (((vec.y*-1) + _lblBg.height/2)-1 > Futile.screen.halfHeight)
            {
              _lblBg.y = Futile.screen.halfHeight-_lblBg.height/2-4;
            }
            
            
            AddChild(_lblBg);
        }
        
        _destLbl = new FLabel("silkscreen",TRCities.cityWithID(carInfo.endCityID).name);
        _destLbl.scale = below?2:1;
        _destLbl.CreateTextQuads();
        if (below) {
          _destLbl.y = wheels.y - (wheels.height/2);
          _destLbl.x = img.x-4;
        }
        else {
          _destLbl.anchorY = 0;
          // In this branch the label is placed using _lblBg, which is only created when below is
          // false.
          _destLbl.y = _lblBg.y;
          _destLbl.x = _lblBg.x;
        }
        
        AddChild(_destLbl);
        
        _fareAmt = new FLabel("silkscreen", TRUtils.tripFare(TRCities.cityWithID(carInfo.startCityID).cityID,TRCities.cityWithID(carInfo.endCityID).cityID).ToString("N0"));
        _fareAmt.scale = below?2:1;
        _fareAmt.y = _destLbl.y-(below?16:4);
        _fareAmt.x = _destLbl.x;
        AddChild(_fareAmt);
        
        _fareSprite = new FSprite("coin");
        _fareSprite.anchorX = 0;
        // Puts the coin left of the centred fare text. For example, with below false, text width
        // 20 and coin width 10, x = fareAmt.x - 10 - 5 - 2 = fareAmt.x - 17. The below case
        // subtracts the full widths because those sprites are drawn at double scale.
        _fareSprite.x = _fareAmt.x-(_fareAmt.textRect.width)/(below?1:2)-_fareSprite.width/(below?1:2)-2;
        _fareSprite.scale = below?2:1;
        _fareSprite.y = _destLbl.y-(below?18:5);
        AddChild(_fareSprite);
   }
   
   /// <summary>
   /// Each part is checked on its own, so this works when nothing or only part of the group is
   /// shown.
   /// </summary>
   public void remLbl()
   {
       if (_lblBg != null) {
           RemoveChild(_lblBg);
           _lblBg = null;
       }
       if (_destLbl != null) {
           RemoveChild(_destLbl);
           _destLbl = null;
       }
       if (_fareSprite != null) {
           RemoveChild(_fareSprite);
           _fareSprite = null;
       }
       if (_fareAmt != null) {
           RemoveChild(_fareAmt);
           _fareAmt = null;
       }
   }
   
   // Passengers
   //-------------------------
   public void addPassengers() {
      // Places each passenger on the body at a random whole-number x that keeps 15 units clear of
      // both ends of the car.
      foreach(NBBitizen biz in passengers) {
        biz.y = img.y+.5f;
        biz.x = (int)UnityEngine.Random.Range(-wheels.width+15,-15);
        AddChild(biz);
      }
  }
  /// <summary>
  /// Leaves the list as it is, so adding passengers again shows the same ones.
  /// </summary>
  public void remPassengers() {
      foreach(NBBitizen biz in passengers) {
        RemoveChild(biz);
      }
  }
  
  // Update Passenger Loc
  //-------------------------
   public override void HandleAddedToStage ()
   {
       // Set up update handler
       Futile.instance.SignalUpdate += HandleUpdate;
       base.HandleAddedToStage ();
   }

   /// <summary>
   /// Pairs with HandleAddedToStage so each time the car is on stage it has exactly one update
   /// subscription.
   /// </summary>
   public override void HandleRemovedFromStage ()
   {
       // remove update handler
       TRGame.Log("TRCar.HandleRemovedFromStage()");
       Futile.instance.SignalUpdate -= HandleUpdate;
       base.HandleRemovedFromStage ();
   }
   
   /// <summary>
   /// Each frame, a passenger whose destX differs from its x has a 1 in 400 chance of getting a new
   /// random destX within the same bounds as addPassengers.
   /// </summary>
   public void HandleUpdate() {
       if (passengers == null) {
           return;
       }
       foreach(NBBitizen biz in passengers) {
           if (biz.destX != biz.x && RXRandom.Int()%400==42) {
             biz.destX = UnityEngine.Random.Range(-wheels.width+15,-15);
           }
       }
   }
}
