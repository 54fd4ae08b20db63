/*
 * Holds a border's thickness, color and gradient flag plus its top and bottom quads; the copy
 * constructor and Clone both go through Copy, which takes all five fields from the model.
 */
using UnityEngine;


public class FDrawingBorder {
	public Color color;
	public float thickness;
	public bool gradient;
	
	public FDrawingQuad topQuad;
	public FDrawingQuad bottomQuad;
	
	public FDrawingBorder(float thickness, Color color, bool gradient) {
		this.thickness = thickness;
		this.gradient = gradient;
		this.color = color;
		
		topQuad = bottomQuad = null;
	}
	
	public FDrawingBorder(FDrawingBorder model) {
		Copy(model);
	}
	
	public FDrawingBorder Clone() {
		return new FDrawingBorder(this);
	}
	
	public void Copy(FDrawingBorder model) {
		this.thickness = model.thickness;
		this.gradient = model.gradient;
		this.color = model.color;
		this.topQuad = model.topQuad;
		this.bottomQuad = model.bottomQuad;
	}
}
