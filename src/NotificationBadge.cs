/*
 * Displays a counter badge whose sprite and label are shown only while the count is above zero.
 * Start resets the count to 0.
 */
using System.Text;
using UnityEngine;

public class NotificationBadge : MonoBehaviour
{
	[SerializeField]
	private UISprite badge;

	[SerializeField]
	private UILabel badgeLabel;

	private int badgeNumber;

	public NotificationBadge()
	{
	}

	private void Start()
	{
		SetBadgeNumber(0);
	}

	public void IncreaseBadgeNumber()
	{
		SetBadgeNumber(badgeNumber + 1);
	}

	/// <summary>
	/// Zero or negative counts hide both parts. An unassigned sprite or label is skipped.
	/// </summary>
	public void SetBadgeNumber(int i)
	{
		badgeNumber = i;
		if (badgeLabel != null)
		{
			badgeLabel.text = new StringBuilder().Append(string.Empty).Append(badgeNumber).ToString();
			badgeLabel.enabled = badgeNumber > 0;
		}
		if (badge != null)
		{
			badge.enabled = badgeNumber > 0;
		}
	}
}
