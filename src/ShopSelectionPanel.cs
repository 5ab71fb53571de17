using UnityEngine;

/// <summary>
/// The category picker of the shop and gear box. Its buttons are named as SelectCategory expects;
/// the shop-only ones (sets, hot deals, currencies) are hidden in the gear box.
/// </summary>
public class ShopSelectionPanel : MonoBehaviour {

	public GameObject[] categories;
	public GameObject[] shopOnlyCategories;

	void Awake() {
		foreach(GameObject go in categories) {
			UIEventListener.Get(go).onClick = OnClickCategory;
		}
	}

	public void SetActive(bool b, ShopInventoryController.Mode mode) {
		gameObject.SetActive(b);
		foreach(GameObject go in shopOnlyCategories) {
			go.SetActive(mode == ShopInventoryController.Mode.SHOP);
		}
	}

	void OnClickCategory(GameObject go) {
		NGUITools.FindInParents<ShopInventoryController>(gameObject).SelectCategory(go);
	}
}
