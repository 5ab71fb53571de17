using UnityEngine;

/// <summary>
/// A tab of the shop and gear box: a toggle that reports its page to the window when it turns on.
/// tabIndex gives its bit in the window's tab mask.
/// </summary>
public class ShopTab : UIComponent {

	public ShopInventoryController.Page page;
	public int tabIndex;

	private UIToggle toggle;

	protected override void Start() {
		base.Start();
		toggle = GetComponent<UIToggle>();
		EventDelegate.Add(toggle.onChange, OnToggle);
	}

	public override void SetEnabled(bool b) {
		base.SetEnabled(b);
		GetComponent<UIButton>().isEnabled = b;
	}

	void OnToggle() {
		NGUITools.FindInParents<ShopInventoryController>(gameObject).OnTabActivate(toggle.value, page);
	}
}
