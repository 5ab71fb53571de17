/*
 * Shows a message in orange in the attached GUIText for a set time. Update counts the timer down
 * and hides the text when it reaches zero, and CancelMessage hides it at once.
 */
using UnityEngine;

[RequireComponent(typeof(GUIText))]
public class Notification : MonoBehaviour 
{
	float timer;
	
	// Update is called once per frame
	void Update () 
	{
		if( timer > 0 )
		{
		    timer -= Time.deltaTime;
		    if( timer <= 0 )
		    {
		        GetComponent<GUIText>().enabled = false;
		    }
		}
	}
	
	public void ShowMessage( string message, float duration )
	{
	    GetComponent<GUIText>().text = message;
	    GetComponent<GUIText>().material.color = new Color( 1, 0.25f, 0 );
	    GetComponent<GUIText>().enabled = true;
	    // A duration of zero or less leaves the message shown until CancelMessage.
	    timer = duration;
	}
	
	public void CancelMessage()
	{
	    timer = 0;
	    GetComponent<GUIText>().enabled = false;
	}
}
