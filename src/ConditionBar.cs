using UnityEngine;

/// <summary>
/// Durability bar of an item slot, coloured from red (worn) to green (new).
/// </summary>
public class ConditionBar : MonoBehaviour
{
	public UISprite bar;
	public int fullWidth = 60;

	public void SetVisible(bool b)
	{
		gameObject.SetActive(b);
	}

	public void SetValue(float durability)
	{
		float d = Mathf.Clamp01(durability);
		bar.width = Mathf.RoundToInt(fullWidth * d);
		bar.color = Color.Lerp(Color.red, Color.green, d);
	}
}
