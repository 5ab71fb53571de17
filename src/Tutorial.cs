using UnityEngine;

/// <summary>
/// Shows one tutorial hint at a time: its text in the hint box and the hand pointing where the
/// caller says. Lives on the TutorialController object; TutorialController decides what to show.
/// </summary>
public class Tutorial : MonoBehaviour
{
	static Tutorial _instance;

	[SerializeField]
	private GameObject box;
	[SerializeField]
	private UILabel label;
	[SerializeField]
	private TutorialHand hand;

	TutorialEvent current;
	TutorialEvent stashed;

	public static Tutorial GetInstance()
	{
		// Loading the TutorialController object runs this component's Awake.
		if (_instance == null)
		{
			TutorialController.GetInstance();
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		if (current == null)
		{
			box.SetActive(false);
			hand.Hide();
		}
	}

	/// <summary>
	/// A stashed hint comes back once no hint is shown and no window is open, unless
	/// TutorialController no longer counts it active.
	/// </summary>
	void Update()
	{
		if (stashed != null && current == null && !UIController.GetInstance().IsModalViewVisible())
		{
			TutorialEvent ev = stashed;
			stashed = null;
			if (TutorialController.GetInstance().IsEventActive(ev.type))
			{
				Show(ev);
			}
		}
	}

	public TutorialEvent.TEvent GetCurrentEvent()
	{
		return current == null ? TutorialEvent.TEvent.NONE : current.type;
	}

	/// <summary>
	/// Shows the text of "tut_" plus the event name, with textInserts in its {0}, {1}... places.
	/// The hand stays hidden until SetFinger or SetFingerScreenPos.
	/// </summary>
	public void ShowEvent(TutorialEvent.TEvent te, params string[] textInserts)
	{
		if (stashed != null && stashed.type == te)
		{
			stashed = null;
		}
		Show(new TutorialEvent(te, textInserts));
	}

	void Show(TutorialEvent ev)
	{
		current = ev;
		label.text = string.Format(Localization.Get("tut_" + ev.type.ToString()), ev.textInserts);
		box.SetActive(true);
		hand.Hide();
		// A hand that followed a transform which is gone since is not shown again.
		bool lockGone = (object)ev.lockTransform != null && ev.lockTransform == null;
		if (ev.hasFinger && !lockGone)
		{
			PlaceFinger();
		}
	}

	public void HideEvent()
	{
		current = null;
		box.SetActive(false);
		hand.Hide();
	}

	/// <summary>
	/// Puts the current hint away, e.g. while a window opens over what it points at; Update shows
	/// it again later.
	/// </summary>
	public void StashEvent()
	{
		if (current != null)
		{
			stashed = current;
			HideEvent();
		}
	}

	/// <summary>
	/// Points the hand at a world position of the interface, optionally following lockTransform as
	/// it moves.
	/// </summary>
	public void SetFinger(TutorialHand.State state, Vector3 pos, float angle = 0f, Transform lockTransform = null)
	{
		if (current == null)
		{
			return;
		}
		current.hasFinger = true;
		current.fingerState = state;
		current.fingerPos = pos;
		current.fingerAngle = angle;
		current.lockTransform = lockTransform;
		PlaceFinger();
	}

	/// <summary>
	/// Places the hand at a screen position, in the state set for this hint, or swiping when none
	/// was set: a hint placed on the screen asks to drag the view.
	/// </summary>
	public void SetFingerScreenPos(Vector3 screenPos)
	{
		if (current == null)
		{
			return;
		}
		Camera cam = NGUITools.FindCameraForLayer(hand.gameObject.layer);
		if (!current.hasFinger)
		{
			current.hasFinger = true;
			current.fingerState = TutorialHand.State.SWIPE_ALL;
		}
		current.fingerPos = cam.ScreenToWorldPoint(screenPos);
		current.lockTransform = null;
		PlaceFinger();
	}

	void PlaceFinger()
	{
		hand.Show(current.fingerState, current.fingerPos, current.fingerAngle);
		if (current.lockTransform != null)
		{
			hand.SetLockTransform(current.lockTransform);
		}
	}
}
