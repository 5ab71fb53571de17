/*
 * Supplies a lock icon's tooltip: the player-lock text in PLAYER mode and the club-lock text in
 * every other mode.
 */
using UnityEngine;

public class ItemLock : UIComponent
{
	private void Start()
	{
		base.Start();
	}

	private void Update()
	{
	}

	protected override string GetTooltipText()
	{
		return (this.mode != ItemLock.Mode.PLAYER) ? Localization.Get("tooltip_clubLock") : Localization.Get("tooltip_playerLock");
	}

	public ItemLock.Mode mode;

	public enum Mode
	{
		PLAYER,
		CLUB
	}
}
