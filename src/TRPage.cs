using System.Collections.Generic;

/// <summary>
/// A page maintains a collection of display objects in a specific stage.
/// All pages are subclassed from here.
/// </summary>
public class TRPage : FContainer {

	public TRPage(Dictionary<string, object> args) {

	}

	public virtual void Start() {
		
	}

    public virtual void Update()
    {
		
    }
	
	public virtual void GameClosing() {
		
	}
	
	public virtual void goBack() {
		
	}
}
