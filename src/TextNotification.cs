using UnityEngine;

/// <summary>
/// The message line over the fishing view: prompts that stay until cleared and notes that fade
/// out after a few seconds.
/// </summary>
public class TextNotification : MonoBehaviour
{
	private const float NOTE_TIME = 3f;
	private const float FADE_TIME = 0.5f;

	public UILabel label;

	private static TextNotification _instance;

	private float showTimer;
	private bool fading;

	public static TextNotification GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(TextNotification)) as TextNotification;
		}
		return _instance;
	}

	/// <summary>
	/// Clears the line and forgets the instance, so the next scene's line is found again.
	/// </summary>
	public void ResetInstance()
	{
		Clear();
		_instance = null;
	}

	public void Clear()
	{
		label.text = string.Empty;
		label.alpha = 0;
		showTimer = 0;
		fading = false;
	}

	public void FadeOut()
	{
		if (label.alpha > 0)
		{
			showTimer = 0;
			fading = true;
		}
	}

	/// <summary>
	/// seconds 0 keeps the text until Clear or FadeOut.
	/// </summary>
	void Show(string text, float seconds)
	{
		label.text = text;
		label.alpha = 1;
		showTimer = seconds;
		fading = false;
	}

	void Update()
	{
		if (showTimer > 0)
		{
			showTimer -= Time.deltaTime;
			if (showTimer <= 0)
			{
				fading = true;
			}
		}
		if (fading)
		{
			label.alpha = Mathf.Max(0, label.alpha - Time.deltaTime / FADE_TIME);
			fading = label.alpha > 0;
		}
	}

	public void EquipItemsMessage(ItemType.Type[] missing)
	{
		string s = string.Empty;
		foreach (ItemType.Type t in missing)
		{
			s += (s.Length > 0 ? "\n" : string.Empty) + Localization.Get("equipMissing_" + t.ToString().ToLower());
		}
		Show(s, 0);
	}

	public void PullMessage()
	{
		Show(Localization.Get("notification_pull"), 0);
	}

	public void FishGotAwayMessage()
	{
		Show(Localization.Get("notification_fishGotAway"), 0);
	}

	public void FishTooHeavyMessage()
	{
		Show(Localization.Get("notification_fishTooHeavy"), NOTE_TIME);
	}

	public void WeighFishMessage()
	{
		Show(Localization.Get("notification_weighFish"), 0);
	}

	public void FishRadarMessage()
	{
		Show(Localization.Get("notification_fishRadar"), NOTE_TIME);
	}

	public void HookingRareMessage()
	{
		Show(Localization.Get("notification_hookingRare"), NOTE_TIME);
	}

	public void HookingEpicMessage()
	{
		Show(Localization.Get("notification_hookingEpic"), NOTE_TIME);
	}

	public void HookingLegendaryMessage()
	{
		Show(Localization.Get("notification_hookingLegendary"), NOTE_TIME);
	}

	/// <summary>
	/// Names the worn item and the durability left in percent.
	/// </summary>
	public void ItemDamageMessage(Item item)
	{
		Show(string.Format(Localization.Get("notification_itemDamage"), item.item_type.name, Mathf.RoundToInt(item.condition.durability_left * 100)), NOTE_TIME);
	}

	/// <summary>
	/// The map position under the nautical map's centre, in metres east and north.
	/// </summary>
	public void BoatTargetCoordinates(Vector3 p)
	{
		Show(string.Format(Localization.Get("notification_boatTarget"), Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z)), 0);
	}
}
