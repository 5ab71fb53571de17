/*
 * Creates a single instance from the SaveController resource prefab on first use and stores values
 * in PlayerPrefs under keys prefixed with the current player's id, so each player's data stays
 * separate. Reads return null for strings, or -1 for numbers, when a key is absent.
 */
using UnityEngine;

public class SaveController : MonoBehaviour {
	static SaveController _instance;
	static FishingClubInterface _interface;

	public static SaveController GetInstance() {
		if (_instance == null) {
			GameObject saveCtrlPref = (GameObject) Instantiate (Resources.Load("SaveController"));
			_instance = saveCtrlPref.GetComponent<SaveController>();
			_interface = FishingClubInterface.GetInstance ();
		}
		return _instance;
	}

    /// <summary>
    /// Example: player id 42 and key coins give TFC_42_coins; needs the interface's player set
    /// before any read or write.
    /// </summary>
    private string GetPrefix() {
        return "TFC_" + _interface.player.id + "_";
    }

	public void WriteString( string key, string v ) {
		PlayerPrefs.SetString( this.GetPrefix() + key, v );
	}

	public void WriteInt( string key, int v ) {
		PlayerPrefs.SetInt( this.GetPrefix() + key, v );
	}

	public void WriteFloat( string key, float v ) {
		PlayerPrefs.SetFloat( this.GetPrefix() + key, v );
	}

	public string ReadString( string key ) {
        key = this.GetPrefix() + key;

		if (PlayerPrefs.HasKey (key))
			return PlayerPrefs.GetString (key);
		else
			return null;
	}
	
	/// <summary>
	/// A stored -1 reads the same as a missing key.
	/// </summary>
	public int ReadInt( string key ) {
        key = this.GetPrefix() + key;

        if (PlayerPrefs.HasKey (key))
			return PlayerPrefs.GetInt (key);
		else
			return -1;
	}
	
	public float ReadFloat( string key ) {
        key = this.GetPrefix() + key;

        if (PlayerPrefs.HasKey (key))
			return PlayerPrefs.GetFloat (key);
		else
			return -1;
	}
}
