/// <summary>
/// Stacks QuestItem children downward in the order of their names r0, r1 and so on, each one below
/// the last by its height plus ySpace. Inactive children are included. Screens taller than 960
/// pixels get 10 extra pixels of spacing.
/// </summary>
public class QuestGrid : UnityEngine.MonoBehaviour
{
    public int ySpace = 2;

    private void Start()
    {
        if (UnityEngine.Screen.height > 960)
        {
            ySpace += 10;
        }
    }

    private void Update()
    {
    }

    public void Reposition()
    {
        var items = GetComponentsInChildren<QuestItem>(true);
        var len = items.Length;
        var totalHeight = 0;
        for (int i = 0; i < len; i++)
        {
            foreach (var item in items)
            {
                if (item.gameObject.name == "r" + i)
                {
                    item.transform.localPosition = new UnityEngine.Vector3(0f, -totalHeight, 0f);
                    totalHeight += item.GetHeight() + ySpace;
                    break;
                }
            }
        }
    }
}
