/*
 * Each frame re-enables the UIButton and BoxCollider found on this object at Start, undoing
 * anything that disabled them.
 */
using UnityEngine;

public class ForcedActiveButton : MonoBehaviour {
	BoxCollider _collider;
	UIButton button;
	
	void Start(){
		_collider = GetComponent<BoxCollider>();
		button = GetComponent<UIButton>();
	}

	void Update() {
		if ( button != null ) {
			if ( !button.isEnabled )
				button.isEnabled = true;
		}
		
		if ( _collider != null ) {
			if ( !_collider.enabled )
				_collider.enabled = true;
		}
	}

}
