/*
 * Runs the equipment panel. It links each ItemSlot to itself and to OnShowRepair, keeps a grid of
 * permanent-gadget widgets in step with the equipped items, and moves a repair cursor with the
 * mouse while a slot reports a repairable item under the pointer. Start builds the grid once; each
 * Update compares the equipped permanent gadgets with the ids in alPerma and rebuilds the grid
 * when they differ.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemPanel : UIComponent
{
	public bool blockDuringRepair { get; set; }

	private void Awake()
	{
		this.wasSignSet = false;
	}

	/// <summary>
	/// Called when the panel's tween ends; ItemSlot checks IsFullyVisible before animating its gain
	/// label.
	/// </summary>
	public void OnTweenFinished()
	{
		this.isFullyVisible = this.isVisible;
	}

	public bool IsFullyVisible()
	{
		return this.isFullyVisible;
	}

	private void Start()
	{
		base.Start();
		this.alPerma = new List<int>();
		this.needsLoading = true;
		this.repairCursor.cachedGameObject.SetActive(false);
		foreach (ItemSlot itemSlot in this.itemSlots)
		{
			itemSlot.repairListener = new delOnShowRepair(this.OnShowRepair);
			itemSlot.SetParent(this);
		}
		this.isVisible = false;
		this.SetPermaGadgets();
	}

	private void SetPermaGadgets()
	{
		// DestroyImmediate removes the child at once, so childCount falls on each pass; a deferred
		// destroy would leave the count unchanged and the loop would never end.
		while (this.gadgetGrid.transform.childCount > 0)
		{
			UnityEngine.Object.DestroyImmediate(this.gadgetGrid.transform.GetChild(0).gameObject);
		}
		if (this._interface != null && this._interface.equipped_items != null)
		{
			this.alPerma.Clear();
			int gadgetNumber = 0;
			foreach (Item item in this._interface.equipped_items)
			{
				// Only permanent gadgets counted in uses, with at least one use left, get a
				// widget; their ids go into alPerma for the checks in Update.
				if (item.item_type.type == ItemType.Type.GADGET && Gadget.IsPermanent(item.item_type.gadget_type))
				{
					if (item.condition.type == Condition.Type.USES)
					{
						if (item.condition.uses_left > 0)
						{
							this.alPerma.Add(item.id);
							GameObject gadgetObject = UnityEngine.Object.Instantiate<GameObject>(this.permaGadget);
							// Names run 0_pg, 1_pg and so on, in creation order.
							gadgetObject.name = gadgetNumber++ + "_pg";
							Transform gadgetTransform = gadgetObject.transform;
							PermaGadget gadget = gadgetObject.GetComponent<PermaGadget>();
							// Reparenting through gadgetTransform.parent keeps world scale, which
							// changes localScale. Restoring it keeps the prefab's own scale under
							// the grid.
							Vector3 localScale = gadgetTransform.localScale;
							gadgetTransform.parent = this.gadgetGrid.transform;
							gadgetTransform.localScale = localScale;
							gadget.SetData(item, this);
						}
					}
				}
			}
			this.gadgetGrid.Reposition();
		}
	}

	private void Update()
	{
		// The sign is set only once, on the first Update.
		if (!this.wasSignSet)
		{
			UIController.GetInstance().SetSign(null, SignController.State.AT_THE_SPOT, 0);
			this.wasSignSet = true;
		}
		// Nothing below runs until the equipped items have been loaded.
		if (this._interface.equipped_items == null)
		{
			return;
		}
		if (this._interface.inventory == null)
		{
			// needsLoading is only set in Start, so the bait inventory for the current spot is
			// requested at most once per Start; the reply callback clears isLoading.
			if (this.needsLoading)
			{
				this.needsLoading = false;
				if (!this.isLoading)
				{
					this.isLoading = true;
					this._interface.Inventory(this._config.CurrentSpot, ItemType.Type.BAIT, delegate(Item[] inv)
					{
						this.isLoading = false;
					});
				}
			}
			return;
		}
		int permanentCount = 0;
		bool allListed = true;
		for (int i = 0; i < this._interface.equipped_items.Length; i++)
		{
			Item item = this._interface.equipped_items[i];
			if (item.item_type.type == ItemType.Type.GADGET)
			{
				if (Gadget.IsPermanent(item.item_type.gadget_type))
				{
					// Counts permanent gadgets still in use. allListed goes false as soon as one of
					// them is missing from alPerma.
					if (item.condition.type != Condition.Type.USES || item.condition.uses_left != 0)
					{
						permanentCount++;
						allListed = false;
						for (int j = 0; j < this.alPerma.Count; j++)
						{
							if (this.alPerma[j] == item.id)
							{
								allListed = true;
								break;
							}
						}
						if (!allListed)
						{
							break;
						}
					}
				}
			}
		}
		bool listedRanOut = false;
		foreach (Item equipped in this._interface.equipped_items)
		{
			// A gadget still listed in alPerma that now has zero uses left forces a rebuild, which
			// drops its widget.
			if (equipped.item_type.type == ItemType.Type.GADGET && equipped.condition.type == Condition.Type.USES && equipped.condition.uses_left == 0 && this.alPerma.IndexOf(equipped.id) != -1)
			{
				listedRanOut = true;
				break;
			}
		}
		// Rebuilds when a listed gadget has run out, when a counted gadget is missing from
		// alPerma, or when the count differs from alPerma's size.
		if (listedRanOut || !allListed || permanentCount != this.alPerma.Count)
		{
			this.SetPermaGadgets();
		}
		if (this.showRepair)
		{
			Vector3 mousePosition = Input.mousePosition;
			// The cursor sits 10 right of and 20 above the mouse position and keeps its own depth.
			this.repairCursor.cachedTransform.localPosition = new Vector3(mousePosition.x + 10f, mousePosition.y + 20f, this.repairCursor.cachedTransform.localPosition.z);
		}
		else
		{
			this.repairCursor.cachedGameObject.SetActive(false);
		}
	}

	private void OnShowRepair(bool b, GameObject _gameObject)
	{
		// Slots call this through repairListener on hover; Update moves the cursor only while
		// showRepair is true.
		this.repairCursor.cachedGameObject.SetActive(b);
		this.showRepair = b;
	}

	private bool isFullyVisible = true;

	public UISprite repairCursor;

	private bool needsLoading;

	private bool isLoading;

	public GameObject permaGadget;

	public UIGrid gadgetGrid;

	private bool showRepair;

	public ItemSlot[] itemSlots;

	private List<int> alPerma;

	private bool isVisible;

	private bool wasSignSet;

	private GameController.State lastState;
}
