/*
 * Drives one animated map pin for a spot or a location: SetSpot or SetLocation picks the locked or
 * unlocked needle sprite and sets the flags that Update reads every frame. Update rescales the
 * pin's position once against a reference widget, pulses and colours the ring, and plays the
 * staggered fall-in that Drop or Reset starts. Hover and double-click are passed to the listeners
 * given to SetListener. Update also raises or hides the MT_SPOT2 tutorial step. Update does
 * nothing until a spot or location has been assigned.
 */
using UnityEngine;
using System;

public class MapNeedle : UIComponent 
{
	private const float REF_WIDTH = 640;
	private const float DROP_TIME = 0.5f;
	private const float DROP_DELAY = 0.2f;

	/// <summary>
	/// The fall-in starts MAX_DIST units along this direction from the resting position, and the
	/// shadow starts along DIR_SHADOW, so the two meet as the pin lands.
	/// </summary>
	private Vector3 DIR_NEEDLE = new Vector3(0.5f, 1.5f, 0).normalized;
	private Vector3 DIR_SHADOW = new Vector3(1, -1, 0).normalized;
	private const float MAX_DIST = 400f;

	private Color COLOR_YELLOW = new Color32(255, 195, 74, 255);
	private Color COLOR_RED = new Color32(222, 7, 0, 255);
	private Color COLOR_GREEN = new Color32(28, 171, 0, 255);
	private Color COLOR_ORANGE = new Color32(233, 131, 56, 255);

	public Map.Type mode;
	
	public int locationId = -1;

	public UISprite needleLocked;
	public UISprite needleUnlocked;
	public UISprite needleSecret;
	public UISprite needleShadow;
	public KotSInfo kotsInfo;

	public UISprite ring;

	public NeedlePlaceholder.PaperSide paperSide;
	
	private Location _location;
	private Spot _spot;

	/// <summary>
	/// This is whichever of needleLocked or needleUnlocked SetSpot or SetLocation last chose, and
	/// it stays null until one of them runs.
	/// </summary>
	private UISprite needle;

	private bool isOver = false;

	private needleClicked listenerClicked;
	private needleHover listenerHover;
	
	/// <summary>
	/// needleScale is the base scale read in Awake. currentScale is the last scale given to
	/// SetNeedlesScale, and Update applies it again every frame while the pin is active.
	/// </summary>
	private Vector3 needleScale;
	private Vector3 pos;

	private float tScale = 0;
	private float delay = 0;
	private float dropTimer = 0;
	
	private bool isLocked = false;
	private bool isReset = false;

	private float tRing = 0;
	private Vector3 ringScale;

	private bool isCurrent = false;
	private bool isActive = false;

	/// <summary>
	/// This is set by SetLocation when no spot of a location that is not the current one can be
	/// entered and is visible. It turns the ring red even when the location itself can be entered.
	/// </summary>
	private bool forceRed = false;
	
	private Vector3 currentScale;
	
	private TutorialController tc;
	private Tutorial tut;

	private int minLevel = 0;

	private bool wasPositioned = false;
	private UIWidget refSprite;
	
	/// <summary>
	/// Update returns at once until SetSpot or SetLocation sets this, because the ring, needle and
	/// tutorial logic all need the chosen needle.
	/// </summary>
	private bool isDataSet = false;

	void Awake()
	{
		// The unlocked sprite's scale is the base for all needle sprites, and the hover
		// enlargement is measured from it.
		needleScale = currentScale = needleUnlocked.cachedTransform.localScale;
		
		needleUnlocked.cachedGameObject.SetActive(false);
		needleShadow.cachedGameObject.SetActive(false);
		needleSecret.cachedGameObject.SetActive(false);
		needleLocked.cachedGameObject.SetActive(false);

		kotsInfo.gameObject.SetActive(false);
	}

	protected override void Start () 
	{
		base.Start();

		// The resting position for every needle sprite comes from the locked sprite, and the drop
		// interpolates towards it.
		pos = needleLocked.cachedTransform.localPosition;

		ClearInfo();

		isOver = false;

		if(ring != null)
		{
			ringScale = ring.cachedTransform.localScale;
		}

		tut = Tutorial.GetInstance();
		tc = TutorialController.GetInstance();
	}

	void OnEnable()
	{
	}
	
	public void Init(bool allowDrop = true)
	{
		SetAlpha(0);
		
		dropTimer = 0;
		// A 10-second delay holds the pin hidden until Drop replaces it with a staggered value.
		// With allowDrop false, the fall starts on the next Update.
		delay = allowDrop ? 10 : 0;	
	}
	
	#region NEEDLE CONTROLS
	
	public void SetAlpha(float _a)
	{
		needleLocked.alpha = _a;
		needleUnlocked.alpha = _a;
		needleSecret.alpha = _a;

		needleShadow.alpha = _a;

		kotsInfo.SetAlpha(_a);
	}

	public void SetReference(UIWidget _ref)
	{
		refSprite = _ref;
		wasPositioned = false;
	}

	void Update()
	{
		if(!isDataSet)
			return;

		// This runs once per SetReference. Example: a reference width of 960 gives a factor of
		// 1.5, so x = 100 becomes 150. In LOCATION mode, the y offset from the reference sprite is
		// scaled by the same factor.
		if(!wasPositioned && refSprite != null && refSprite.width != REF_WIDTH)
		{
			float _diffScale = refSprite.width / REF_WIDTH;

			Vector3 _refPos = transform.localPosition;
			_refPos.x *= _diffScale;

			if(mode == Map.Type.LOCATION)
			{
				Vector3 _parentPos = refSprite.cachedTransform.localPosition;
				_refPos.y = _parentPos.y + (_refPos.y - refSprite.cachedTransform.localPosition.y) * _diffScale;
			}


			transform.localPosition = _refPos;

			wasPositioned = true;
		}
		

		if(ring != null)
		{
			tRing += Time.deltaTime;

			// The ring pulses once per second between 0.5 and 0.9 of its base scale. Locked pins
			// hold 0.6, and the ring is shrunk to nearly nothing while the pin waits, falls or is
			// inactive.
			float _scTemp = 0.7f + Mathf.Sin(tRing * Mathf.PI * 2) * 0.2f;
			if(isLocked)
			{
				_scTemp = 0.6f;
			}

			if(dropTimer > 0 || delay > 0 || !isActive)
				_scTemp = 0.0001f;

			ring.cachedTransform.localScale = new Vector3(ringScale.x * _scTemp, ringScale.y * _scTemp, 1);
		}
		
		if(delay > 0)
		{
			delay = Mathf.Max(0, delay - Time.deltaTime);

			// The fall starts on the frame the delay runs out.
			if(delay == 0)
				dropTimer = DROP_TIME;
		}
		else if (dropTimer > 0 && needle != null)
		{
			dropTimer = Mathf.Max(0, dropTimer - Time.deltaTime);
			// With e as the elapsed fraction, _temp = 1 − e². At e = 0 the pin is the full 400
			// units out and transparent. At e = 0.5 it is 0.75 of the way out, and at e = 1 it
			// rests at pos, fully opaque. So it falls faster as it lands.
			float _temp = 1 - Mathf.Pow(1 - dropTimer / DROP_TIME, 2);

			needle.cachedTransform.localPosition = Vector3.Lerp(pos, pos + DIR_NEEDLE * MAX_DIST, _temp);
			needleShadow.cachedTransform.localPosition = Vector3.Lerp(pos, pos + DIR_SHADOW * MAX_DIST, _temp);

			SetAlpha(1 - _temp);

			if(dropTimer == 0)
			{
				needle.cachedGameObject.SetActive(true);
				ring.cachedGameObject.SetActive(true);
				needleShadow.cachedGameObject.SetActive(true);
			}
		}


		// Priority order: hover gives yellow, then locked or forceRed gives red, then the current
		// spot or location gives orange, and otherwise the ring is green.
		if(isOver)
		{
			ring.color = COLOR_YELLOW;
		}
		else if(isLocked || forceRed)
		{
			ring.color = COLOR_RED;
		}
		else
		{
			ring.color = isCurrent ? COLOR_ORANGE : COLOR_GREEN;
		}

		if(!isActive)
		{
			needle.cachedTransform.localScale = 0.0001f * Vector3.one;
		}
		else
		{
			needle.cachedTransform.localScale = currentScale;
		}


		if (dropTimer == 0 && isActive)
		{
			if(_spot != null)
			{
				kotsInfo.gameObject.SetActive(true);
				kotsInfo.AllowActive(_spot.id);
			}
		}



		MapTable _mT = MapTable.GetInstance();

		// The tutorial pointer appears only once the pin has landed at full scale. The pin must be
		// spot 2 on location 1, and the player must be level 3 or above with quest 6 activated. No
		// other tutorial event or modal view may be showing.
		if(delay == 0 && dropTimer == 0 && isActive && needle.cachedTransform.localScale == Vector3.one &&
			_spot != null && _spot.id == 2 && 
		   _mT.GetCurrentMap() != null && _mT.GetCurrentMap().locationId == 1 &&
			tc.IsEventActive(TutorialEvent.TEvent.MT_SPOT2) && !isLocked && 
		   tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE &&
		   !UIController.GetInstance().IsModalViewVisible() &&
			_interface.player != null && _interface.player.experience.level >= 3 &&
			tc.WasQuestActivated(6) && !tc.IsEventActive(TutorialEvent.TEvent.MT_INVENTORY_BUTTON))
		{
			tc.ShowEvent(TutorialEvent.TEvent.MT_SPOT2);
			tut.SetFinger(TutorialHand.State.TAP, transform.position);
		}
		else if(tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_SPOT2 && 
		        UIController.GetInstance().IsModalViewVisible()
			)
		{
			tut.HideEvent();
		}
	}
	
	private void SetNeedleState()
	{
		needleLocked.cachedGameObject.SetActive(needle == needleLocked);
		needleUnlocked.cachedGameObject.SetActive(needle == needleUnlocked);
		needleSecret.cachedGameObject.SetActive(false);
	}
	
	public void SetSpot(Spot s)
	{
		if(needle != null)
			needle.cachedGameObject.SetActive(false);

		// If neither branch matches, needle and isLocked keep their previous values; a pin that has
		// no needle yet takes the locked one.
		if (s.can_enter)
		{
			needle = needleUnlocked;
			isLocked = false;
		}
		else if (!s.requirements_met || needle == null)
		{
			needle = needleLocked;
			isLocked = true;
		}

		ConfigController _c = ConfigController.GetInstance();

		ring.cachedGameObject.SetActive(true);
		// A pin is marked current when it shows the spot ConfigController holds as current, and
		// its ring turns orange.
		if(_c.CurrentSpot != null && s.id == _c.CurrentSpot.id)
		{
			isCurrent = true;
		}
		else
		{
			isCurrent = false;
		}
		
		_spot = s;

		isOver = false;
		
		SetNeedleState();

		// Clearing the location makes SetActive and Reset treat this pin as a spot pin.
		_location = null;

		isDataSet = true;
	}
	
	public void SetActive(bool b, NeedleInfo info)
	{
		if(info == null)
			return;

		if(!b)
		{	
			SetNeedlesScale(needleScale);

			info.SetActive(false);
			isOver = false;
		}
		else 
		{
			info.SetNeedle(this);

			SetNeedlesScale(needleScale * 1.2f);
			
			// A spot takes precedence over a location when filling the info panel.
			if(_spot != null) 
			{
				info.SetSpot(_spot);
			}
			else if(_location != null)
			{
				info.SetLocation(_location, minLevel);
			}

			isOver = true;

			info.SetActive(true);
		}
	}
	
	public void SetLocation(Location l)
	{
		ConfigController _config = ConfigController.GetInstance();

		forceRed = false;
	
		if(_config.CurrentLocation != null && l.id == _config.CurrentLocation.id)
		{
			isCurrent = true;
		}
		else
		{
			minLevel = 1000;

			bool _hasActivatedSpot = false;

			// The scan stops at the first spot that can be entered and is visible. Before that,
			// minLevel becomes the lowest PLAYERLEVEL need, but any spot with no level requirement
			// pins it to 1. Example: needs of 5 then 3 give 3. With no spots, minLevel stays 1000
			// and forceRed becomes true.
			for(int i = 0; i < l.spots.Length; ++i)
			{
				if(l.spots[i].can_enter && l.spots[i].visible_on_map)
				{
					_hasActivatedSpot = true;
					break;
				}
				
				bool _hasXP = false;
				
				for(int j = 0; j < l.spots[i].requirements.Length; ++j)
				{
					if(l.spots[i].requirements[j].type == Requirement.Type.PLAYERLEVEL)
					{			
						minLevel = Mathf.Min(minLevel, l.spots[i].requirements[j].needs);
						_hasXP = true;
					}
				}
				
				if(!_hasXP)
				{
					minLevel = 1;
				}	
			}
			
			forceRed = !_hasActivatedSpot;
			
			isCurrent = false;
		}

		if (l.can_enter)
		{
			// An enterable location with no usable spot shows the locked sprite but keeps isLocked
			// false, so a double-click still reaches the listener.
			needle = forceRed ? needleLocked : needleUnlocked;
			isLocked = false;
		}
		else if (!l.requirements_met || needle == null)
		{
			needle = needleLocked;
			isLocked = true;
		}

		_location = l;
		_spot = null;

		isOver = false;

		SetNeedleState();

		isDataSet = true;
	}
	
	public void ClearInfo()
	{
		needleLocked.gameObject.SetActive(false);
		needleUnlocked.gameObject.SetActive(false);
		needleSecret.gameObject.SetActive(false);

		needleShadow.gameObject.SetActive(false);

		ring.gameObject.SetActive(false);

		kotsInfo.Reset();
	}
	
	public void ShowTooltip()
	{
		// This goes through the same path as a click, which passes the pin to the hover listener.
		OnClick();
	}

	private void SetNeedlesScale(Vector3 _scale)
	{
		needleLocked.cachedTransform.localScale = _scale;
		needleUnlocked.cachedTransform.localScale = _scale;
		needleSecret.cachedTransform.localScale = _scale;

		needleUnlocked.cachedTransform.localScale = _scale;

		currentScale = _scale;
	}

	#endregion

	private void OnClick()
	{
		listenerHover(this);
	}
	
	public void OnDoubleClick()
	{
		// Locked pins ignore double-clicks. After the listener runs, the spot-2 tutorial chain is
		// confirmed, and any other tutorial event is hidden.
		if(listenerClicked != null && !isLocked)
		{
			listenerClicked(this);
			
			TutorialController t = TutorialController.GetInstance();
			
			if(_spot != null && _spot.id == 2 && 
			   t.IsEventActive(TutorialEvent.TEvent.MT_SPOT2))
			{
				t.ConfirmMapChain();
			}
			else
			{
				Tutorial.GetInstance().HideEvent();
			}
		}
	}
	
	public void SetListener(needleClicked _listenerC, needleHover _listenerH)
	{
		listenerClicked = _listenerC;
		listenerHover = _listenerH;
	}
	
	public void Reset(bool setActive)
	{
		SetNeedlesScale(needleScale);

		// Calling the stored setter again picks the needle sprite afresh and resets the hover
		// state.
		if(_location != null)
			SetLocation(_location);
		else if(_spot != null)
			SetSpot(_spot);
		
		needleShadow.cachedGameObject.SetActive(setActive);
		
		if(setActive)
		{
			// Init sets alpha to 0 and a 10-second delay, so the pin stays hidden until Drop or
			// that delay lets it fall.
			Init();
			isActive = true;
		}
		else
		{
			isActive = false;
		}
	}

	public void Drop(int index)
	{
		Reset(true);
		// Pins fall 0.2 s apart by index. Example: index 3 waits 0.6 s, and index 0 starts falling
		// at once.
		delay = index * DROP_DELAY;

		if(delay == 0)
			dropTimer = DROP_TIME;

		isActive = true;
	}

	public int GetUnlockLevel()
	{
		// This returns the first PLAYERLEVEL requirement of the spot. It returns -1 for location
		// pins or when there is no level requirement.
		if(_spot == null)
			return -1;

		for(int i = 0; i < _spot.requirements.Length; i++)
		{
			if(_spot.requirements[i].type == Requirement.Type.PLAYERLEVEL)
				return _spot.requirements[i].needs;
		}

		return -1;
	}
}
