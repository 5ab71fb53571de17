// Stand-in for Unity Standard Assets' water (UnityStandardAssets.Water): a water tile that draws nothing.
namespace UnityStandardAssets.Water
{
    public class WaterTile : UnityEngine.MonoBehaviour { }
}
