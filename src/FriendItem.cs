using UnityEngine;

/// <summary>
/// One row of the friend picker. A user toggle is passed to listener, which must be assigned and
/// may refuse the change.
/// </summary>
public class FriendItem : MonoBehaviour {

	public UILabel _name;
	public UIToggle checkBox;
	FacebookFriend facebookFriend;

	#region Selection Handler
	public delOnSelectedFriend listener {
		get;
		set;
	}

	private bool _isSelected;
	public bool isSelected {
		get { 
			return _isSelected; 
		}
		
		set { 
			checkBox.value = value; 
			_isSelected = value;
		}
	}
	#endregion
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
        _isSelected = false;                       
        EventDelegate.Set(checkBox.onChange, OnCheckboxActivate);
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
	}
	
	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <returns>
	/// The name.
	/// </returns>
	public string GetName() {
		return _name.text;
	}

	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear () {
		checkBox.value = false;
	} 

	/// <summary>
	/// Sets the data.
	/// </summary>
	/// <param name='_ff'>
	/// _ff.
	/// </param>
	/// <param name='isChecked'>
	/// Is checked.
	/// </param>
	public void SetData ( FacebookFriend _ff, bool isChecked ) {
		facebookFriend = _ff;
		_name.text = _ff.name;
        // The listener is detached while the stored state is applied, so filling the row is not
        // reported as a user choice.
        EventDelegate.Remove(checkBox.onChange, OnCheckboxActivate);
		checkBox.value = isChecked;
        EventDelegate.Set(checkBox.onChange, OnCheckboxActivate);
	}
	
	/// <summary>
	/// Gets the facebook friend.
	/// </summary>
	/// <returns>
	/// The facebook friend.
	/// </returns>
	public FacebookFriend GetFacebookFriend() {
		return facebookFriend;
	}

	/// <summary>
	/// Raises the checkbox activate event.
	/// </summary>
	private void OnCheckboxActivate() {
        bool currentValue = UIToggle.current.value;
		// On refusal the box is reset to unchecked. _isSelected changes only when the change is
		// accepted.
		if(!listener(facebookFriend, currentValue))
 			checkBox.value = false;
        else
            _isSelected = currentValue;
	}
}
