using UnityEngine;

/// <summary>
/// Lays out the active reward items in one centred row and reveals them by fading their widgets
/// in. Clear hides them until the next Show.
/// </summary>
public class QuestRewardGrid : MonoBehaviour
{
    private const float FADE_TIME = 0.5f;

    public int cellWidth = 160;

    private float tFade;

    private void Update()
    {
        if (tFade > 0)
        {
            tFade = Mathf.Max(0f, tFade - Time.deltaTime);
            SetAlpha(1f - tFade / FADE_TIME);
        }
    }

    /// <summary>
    /// Active children only, centred on the grid; for example three items at a cell width of 160
    /// sit at -160, 0 and 160.
    /// </summary>
    public void Reposition()
    {
        var items = GetComponentsInChildren<QuestRewardItem>();
        for (var i = 0; i < items.Length; i++)
        {
            var x = (i - (items.Length - 1) / 2f) * cellWidth;
            items[i].transform.localPosition = new Vector3(x, 0f, 0f);
        }
    }

    /// <summary>
    /// The particles, when given, play only with playParticles set.
    /// </summary>
    public void Show(UIParticleSource particles, bool playParticles)
    {
        if (particles != null)
        {
            particles.gameObject.SetActive(playParticles);
        }

        SetAlpha(0f);
        tFade = FADE_TIME;
    }

    public void Clear()
    {
        tFade = 0f;
        SetAlpha(0f);
    }

    private void SetAlpha(float alpha)
    {
        foreach (var item in GetComponentsInChildren<QuestRewardItem>(true))
        {
            item.GetComponent<UIWidget>().alpha = alpha;
        }
    }
}
