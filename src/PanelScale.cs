/*
 * Empty component: its Start and Update do nothing.
 */
using UnityEngine;

public class PanelScale : MonoBehaviour
{
	public PanelScale()
	{
	}

	private void Update()
	{
	}

	private void Start()
	{
	}
}
