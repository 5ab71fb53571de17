using UnityEngine;

public class MapPaperSecret : MonoBehaviour 
{
	
	public UILabel[] requirements;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void SetRequirements()
	{
	}

	/// <summary>
	/// Every label in requirements gets the same alpha, so the array must be assigned.
	/// </summary>
	public void SetAlpha(float _a)
	{
		foreach(UILabel r in requirements)
		{
			r.alpha = _a;
		}
	}
}
