using UnityEngine;

/// <summary>
/// Depth of a window: its panels keep their depths relative to the window's base, so a window
/// moved to a new base stays above the one below it.
/// </summary>
public class ZOffset : MonoBehaviour
{
	/// <summary>
	/// The base the window's panels were laid out at.
	/// </summary>
	public int zBase;

	private UIPanel[] panels;
	private int[] offsets;

	void CollectPanels()
	{
		if (panels != null)
		{
			return;
		}
		panels = GetComponentsInChildren<UIPanel>(true);
		offsets = new int[panels.Length];
		for (int i = 0; i < panels.Length; i++)
		{
			offsets[i] = panels[i].depth - zBase;
		}
	}

	public int GetZBase()
	{
		return zBase;
	}

	public int GetZMax()
	{
		CollectPanels();
		int max = zBase;
		foreach (UIPanel p in panels)
		{
			max = Mathf.Max(max, p.depth);
		}
		return max;
	}

	public void SetZBase(int z)
	{
		CollectPanels();
		zBase = z;
		for (int i = 0; i < panels.Length; i++)
		{
			panels[i].depth = z + offsets[i];
		}
	}
}
