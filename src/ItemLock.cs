using UnityEngine;

// Token: 0x020006F6 RID: 1782
public class ItemLock : UIComponent
{
	// Token: 0x06003A3D RID: 14909 RVA: 0x00005502 File Offset: 0x00003702
	private void Start()
	{
		base.Start();
	}

	// Token: 0x06003A3E RID: 14910 RVA: 0x00006875 File Offset: 0x00004A75
	private void Update()
	{
	}

	// Token: 0x06003A41 RID: 14913 RVA: 0x0012DB17 File Offset: 0x0012BD17
	protected override string GetTooltipText()
	{
		// Any mode other than PLAYER, CLUB included, gets the club text.
		return (this.mode != ItemLock.Mode.PLAYER) ? Localization.Get("tooltip_clubLock") : Localization.Get("tooltip_playerLock");
	}

	// Token: 0x04003810 RID: 14352
	public ItemLock.Mode mode;

	// Token: 0x020006F7 RID: 1783
	public enum Mode
	{
		// Token: 0x04003813 RID: 14355
		PLAYER,
		// Token: 0x04003814 RID: 14356
		CLUB
	}
}
