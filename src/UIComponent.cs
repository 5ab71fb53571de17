using UnityEngine;
using System.Collections;

public class UIComponent : MonoBehaviour  
{
	public string id;
	public CounterIndex counterIndex = null;
	
	protected FishingClubInterface _interface;
	protected ConfigController _config;
	
	private bool _enabled = true;
	protected UIController controller;
	
	ArrayList alWidgets = new ArrayList();
	
	///////////////////////////////////////////////////////////////
	// monobehaviour functions ////////////////////////////////////
	///////////////////////////////////////////////////////////////
	protected virtual void Start()
	{
		// get interface
		_interface = FishingClubInterface.GetInstance();
		_config = MonoSingleton<ConfigController>.GetInstance();
		controller = UIController.GetInstance();
	}
	
	///////////////////////////////////////////////////////////////
	// public functions ///////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	private void OnTooltip(bool show)
	{
	}
	
	protected virtual string GetTooltipText()
	{
		return null;
	}
	
	public virtual void SetEnabled(bool b){
		_enabled = b;
	}
	
	public bool GetEnabled()
	{
		return _enabled;
	}
	
	///////////////////////////////////////////////////////////////
	// helper functions ///////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	public Rect GetScreenDimensions()
	{
		// in order to get the values of the Outline rect for the sprite, we take the dimensions of all child objects
		Transform transform = this.transform;
		alWidgets.Clear();
		FindAllWidgets(transform);
		
		// Seeded so the first widget sets the left and top edges; width and height hold the right
		// and bottom edges until they are converted below.
		Rect s = new Rect(10000, -10000, 0, 0);
		
		if(alWidgets.Count > 0){
			foreach(UIWidget w in alWidgets){
				transform = w.transform;
				float width = w.width;
				float height = w.height;
				
				Vector2 so = GetScreenPosition(transform);
				float x = so.x;
				float y = so.y;
				
				x = Mathf.Round(w.pivotOffset.x * width + x);
				y = Mathf.Round(w.pivotOffset.y * height + y);
				
				s.x = Mathf.Min(s.x, x);
				s.y = Mathf.Max(s.y, y);
				s.width = Mathf.Max(s.width, x + width);
				s.height = Mathf.Min(s.height, y - height);
			}
			
			// Edges become a size, e.g. left 100, right 300, top 50 and bottom -30 give 200 by 80.
			s.width = s.width - s.x;
			s.height = Mathf.Abs(s.height - s.y);
			
			s.y *= -1;
			
			return s;
		}else{
			// the system could not find any widgets!
			return new Rect(0,0,0,0);
		}
		
	}
	
	private void FindAllWidgets(Transform start){
		// Depth-first, and includes this object itself.
		if(start.GetComponent(typeof(UIWidget)) as UIWidget!=null){
			alWidgets.Add(start.GetComponent(typeof(UIWidget)) as UIWidget);
		}
		
		for(int i = 0; i < start.childCount; i++){
			FindAllWidgets(start.GetChild(i).transform);
		}
	}
	
	Vector2 GetScreenPosition(Transform t){
		Transform start = t;
		Vector2 v = t.localPosition;
		
		// Sums local positions up to the nearest ancestor with a UIAnchor, or up to the root when
		// there is none, ignoring scale and rotation.
		while(start.parent != null && (start.GetComponent(typeof(UIAnchor)) as UIAnchor) == null){
			start = start.parent;
			v.x += start.localPosition.x;
			v.y += start.localPosition.y;
		}
		
		// Integer halves, e.g. a width of 1025 adds 512.
		v.x += Screen.width/2;
		v.y += -Screen.height/2;
		
		return v;
	}
	
	protected void SetIndexValue(int v){
		if(counterIndex != null){
			counterIndex.SetValue (v);
		}
	}
}
