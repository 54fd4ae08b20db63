/*
 * Draws daily revenue, miles and cars as three lines over a chart image placed at the bottom of
 * the screen. Each line is scaled to its own maximum, with floors of 1000, 200 and 200, so all
 * three share the gHeight range, and days are spaced gPoint apart.
 */
using UnityEngine;

public class TRStatsGraph : FContainer
{
	public static float gHeight = 50;
	public static float gWidth = 100;
	/// <summary>
	/// Horizontal distance between consecutive days.
	/// </summary>
	public static float gPoint = 5;
	
	public TRStatsGraph(System.Collections.Generic.List<TRDailyStat> stats)
	{
		TRGame.Log("draw graph");
		// The caller's list loses this entry, since the same list object is changed.
		if (stats.Count > 0 && stats[0].day == System.DateTime.Today) {
			// current day mid-game tracking, skip rendering
			stats.RemoveAt(0);
		}
		
		FSprite bg = new FSprite("chart");
		bg.anchorX = 0;
		bg.anchorY = 0;
		AddChild(bg);
		
		bg.y -= 10;
		
		x -= bg.width/2;
		// Places the background's bottom edge half its height above the screen bottom.
		y = -Futile.screen.halfHeight + bg.height/2;
		
		
		FDrawingSprite revenueLine = new FDrawingSprite (@"Images/line1");
		revenueLine.SetLineColor(new Color(0.14901961f,0.53333336f,1));
		
		// Floor for the scale, so small values don't fill the whole height.
		float maxRevenue = 1000;
		
		FDrawingSprite milesLine = new FDrawingSprite (@"Images/line1");
		milesLine.SetLineColor(new Color(0.6392157f, 0.96862745f, 0));
		
		float maxMiles = 200;
		
		FDrawingSprite carsLine = new FDrawingSprite (@"Images/line1");
		carsLine.SetLineColor(new Color(1,0,0.5764706f));
		
		float maxCars = 200;
		
		revenueLine.SetLineThickness (1f);
		revenueLine.SetLineCapStyle (FTDrawingCapStyle.NONE);
		revenueLine.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		milesLine.SetLineThickness (1f);
		milesLine.SetLineCapStyle (FTDrawingCapStyle.NONE);
		milesLine.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		carsLine.SetLineThickness (1f);
		carsLine.SetLineCapStyle (FTDrawingCapStyle.NONE);
		carsLine.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		foreach (TRDailyStat stat in stats) {
			if (stat.revenue > maxRevenue)
				maxRevenue = stat.revenue;
			if (stat.miles > maxMiles)
				maxMiles = stat.miles;
			if (stat.cars > maxCars) 
				maxCars= stat.cars;
		}
		
		// If revenue peaks at 2000, revScale is 0.025 and a day with 1000 is drawn at y 25.
		float revScale = gHeight/maxRevenue;
		float milesScale = gHeight/maxMiles;
		float carsScale = gHeight/maxCars;
		
		for (int i=0;i<stats.Count;i++) {
			TRGame.Log("draw Item");
			if (i==0) {
				revenueLine.MoveTo(i * gPoint,stats[0].revenue * revScale);
				milesLine.MoveTo(i * gPoint,stats[0].miles * milesScale);
				carsLine.MoveTo(i * gPoint,stats[0].cars * carsScale);
				
				// A single day gets a 1-unit segment so something is drawn.
				if (stats.Count == 1) {
					revenueLine.LineTo(i*gPoint + 1, stats[0].revenue * revScale);
					milesLine.LineTo(i*gPoint + 1, stats[0].miles * milesScale);
					carsLine.LineTo(i*gPoint + 1, stats[0].cars * carsScale);
				}
			} else {
				revenueLine.LineTo(i*gPoint,stats[i].revenue * revScale);
				milesLine.LineTo(i*gPoint,stats[i].miles * milesScale);
				carsLine.LineTo(i*gPoint,stats[i].cars * carsScale);
			}
		}
	
		revenueLine.Flush();
		milesLine.Flush();
		carsLine.Flush();
	
		AddChild(revenueLine);
		AddChild(milesLine);
		AddChild(carsLine);
	}
}
