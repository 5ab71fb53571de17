/*
 * Shows the global catch count once, on the first frame after continents load; the -1 sentinel
 * blocks later updates.
 */
using UnityEngine;

public class FishCounter : MonoBehaviour 
{ 	
	public UILabel count;	
	private FishingClubInterface _interface;
	private int val = -1;

    void Start()
    {
        _interface = FishingClubInterface.GetInstance();
    }
	
	void Update () 
    {	
		if(_interface.continents != null && val == -1)
		{				
			val = _interface.globalCatches;	
			count.text = val.ToString("N0", ConfigController.GetInstance().cultureInfo);
		}
	}
}
