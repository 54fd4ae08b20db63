using UnityEngine;

public class TRStatsGraph : FContainer
{
	public static float gHeight = 50;
	public static float gWidth = 100;
	public static float gPoint = 5;
	
	public TRStatsGraph(System.Collections.Generic.List<TRDailyStat> stats)
	{
		TRGame.Log("draw graph");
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
		y = -Futile.screen.halfHeight + bg.height/2;
		
		
		FDrawingSprite sprite = new FDrawingSprite (@"Images/line1");
		sprite.SetLineColor(new Color(0.14901961f,0.53333336f,1));
		
		float maxRevenue = 1000;
		
		FDrawingSprite sprite2 = new FDrawingSprite (@"Images/line1");
		sprite2.SetLineColor(new Color(0.6392157f, 0.96862745f, 0));
		
		float maxMiles = 200;
		
		FDrawingSprite sprite3 = new FDrawingSprite (@"Images/line1");
		sprite3.SetLineColor(new Color(1,0,0.5764706f));
		
		float maxCars = 200;
		
		sprite.SetLineThickness (1f);
		sprite.SetLineCapStyle (FTDrawingCapStyle.NONE);
		sprite.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		sprite2.SetLineThickness (1f);
		sprite2.SetLineCapStyle (FTDrawingCapStyle.NONE);
		sprite2.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		sprite3.SetLineThickness (1f);
		sprite3.SetLineCapStyle (FTDrawingCapStyle.NONE);
		sprite3.SetLineJointStyle (FTDrawingJointStyle.BEVEL);
		
		foreach (TRDailyStat stat in stats) {
			if (stat.revenue > maxRevenue)
				maxRevenue = stat.revenue;
			if (stat.miles > maxMiles)
				maxMiles = stat.miles;
			if (stat.cars > maxCars) 
				maxCars= stat.cars;
		}
		
		float revScale = gHeight/maxRevenue;
		float milesScale = gHeight/maxMiles;
		float carsScale = gHeight/maxCars;
		
		for (int i=0;i<stats.Count;i++) {
			TRGame.Log("draw Item");
			if (i==0) {
				sprite.MoveTo(i * gPoint,stats[0].revenue * revScale);
				sprite2.MoveTo(i * gPoint,stats[0].miles * milesScale);
				sprite3.MoveTo(i * gPoint,stats[0].cars * carsScale);
				
				if (stats.Count == 1) {
					sprite.LineTo(i*gPoint + 1, stats[0].revenue * revScale);
					sprite2.LineTo(i*gPoint + 1, stats[0].miles * milesScale);
					sprite3.LineTo(i*gPoint + 1, stats[0].cars * carsScale);
				}
			} else {
				sprite.LineTo(i*gPoint,stats[i].revenue * revScale);
				sprite2.LineTo(i*gPoint,stats[i].miles * milesScale);
				sprite3.LineTo(i*gPoint,stats[i].cars * carsScale);
			}
		}
	
		sprite.Flush();
		sprite2.Flush();
		sprite3.Flush();
	
		AddChild(sprite);
		AddChild(sprite2);
		AddChild(sprite3);
	}
}
