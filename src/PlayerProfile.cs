using UnityEngine;

/// <summary>
/// A player's card: name, level and catches. In account selection it offers a Select button
/// that reports the player's id to selectListener.
/// </summary>
public class PlayerProfile : MonoBehaviour
{
	public UILabel lblName;
	public UILabel lblLevel;
	public UILabel lblCatches;
	/// <summary>
	/// Marks the account that is linked to the Facebook profile.
	/// </summary>
	public GameObject facebookMark;
	public UIButton btnSelect;
	/// <summary>
	/// Marks the account that will be kept.
	/// </summary>
	public GameObject check;

	public OnClickProfileSelect selectListener;

	private Player player;

	void Awake()
	{
		UIEventListener.Get(btnSelect.gameObject).onClick = OnClickSelect;
	}

	/// <summary>
	/// isFacebookAccount marks the account linked to the profile, selectable shows Select and
	/// withCheck shows the check mark.
	/// </summary>
	public void SetPlayer(Player p, bool isFacebookAccount, bool selectable, bool withCheck)
	{
		player = p;
		lblName.text = string.IsNullOrEmpty(p.nick_name) ? p.name : p.nick_name;
		lblLevel.text = p.experience.level.ToString();
		lblCatches.text = p.catch_count.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
		facebookMark.SetActive(isFacebookAccount);
		btnSelect.gameObject.SetActive(selectable);
		check.SetActive(withCheck);
	}

	void OnClickSelect(GameObject go)
	{
		if (selectListener != null)
		{
			selectListener(player.id);
		}
	}
}
