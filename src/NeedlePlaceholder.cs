/*
 * Scene marker storing the paper side, map mode and location id.
 */
using UnityEngine;

public class NeedlePlaceholder : MonoBehaviour
{
    public enum PaperSide { LEFT, RIGHT };
	public PaperSide paperSide;
    public Map.Type mode;
    public int locationId;
}
