/*
 * Arrow buttons shift the nautical map by a fixed step through GameController; each arrow passes
 * the opposite-signed offset along x or z.
 */
using UnityEngine;

public class NauticalMapArrow : MonoBehaviour
{
    public float step = 50f;

	public void MoveMapRight()
	{
        MoveMap(new Vector3(-step, 0f, 0f));
	}

	public void MoveMapLeft()
	{
        MoveMap(new Vector3(step, 0f, 0f));
	}

	public void MoveMapDown()
	{
        MoveMap(new Vector3(0f, 0f, step));
	}

	public void MoveMapUp()
	{
        MoveMap(new Vector3(0f, 0f, -step));
	}

    void MoveMap(Vector3 delta)
    {
		GameController gc = GameController.GetInstance();
        if (gc)
            gc.MoveNauticalMap(delta);
    }
}
