using UnityEngine;

/// <summary>
/// One requirement row of the quest modal. SetRequirement fills it invisibly; Show reveals it, at
/// once while browsing (DEFAULT) and faded in during the NEW and COMPLETED reveals.
/// </summary>
public class QuestItem : MonoBehaviour
{
    private const float FADE_TIME = 0.5f;

    public UILabel description;
    public UISprite background;
    public UISprite check;

    private QuestRequirement requirement;
    private UIWidget widget;
    private float tFade;

    private void Awake()
    {
        widget = GetComponent<UIWidget>();
    }

    private void Update()
    {
        if (tFade > 0)
        {
            tFade = Mathf.Max(0f, tFade - Time.deltaTime);
            widget.alpha = 1f - tFade / FADE_TIME;
        }
    }

    /// <summary>
    /// The background marks every other row. With markCompleted false (the COMPLETED view) the
    /// check is left for Show, so it appears with the row.
    /// </summary>
    public void SetRequirement(QuestRequirement req, bool showBackground, bool markCompleted)
    {
        requirement = req;
        description.text = MonoSingleton<ConfigController>.GetInstance().FormatDescription(req.description);
        background.enabled = showBackground;
        check.enabled = markCompleted && req.completed;
        tFade = 0f;
        widget.alpha = 0f;
    }

    public void Show(QuestController.ViewType viewType)
    {
        check.enabled = (requirement != null && requirement.completed) || viewType == QuestController.ViewType.COMPLETED;
        if (viewType == QuestController.ViewType.DEFAULT)
        {
            tFade = 0f;
            widget.alpha = 1f;
        }
        else
        {
            tFade = FADE_TIME;
        }
    }

    /// <summary>
    /// The row's widget height, or the description's when the text wraps to more lines.
    /// </summary>
    public int GetHeight()
    {
        return Mathf.Max(GetComponent<UIWidget>().height, description.height);
    }
}
