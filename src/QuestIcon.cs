/// <summary>
/// Selectable icon that shows a quest's image, uses the quest name as its tooltip and reports its
/// list index to a listener. SetQuest stores the quest and index, can switch the toggle on, shows a
/// spinner and requests the image; a null quest hides the icon instead. The toggle's change event
/// calls the listener only when the toggle turns on and a quest is set, so deselection is ignored.
/// Activate looks up the toggle itself if it is called before Start.
/// </summary>
public class QuestIcon : UIComponent
{
    public delOnClickIcon listener { get; set; }
    public UITexture icon;
    public Spinner spinner;
    private PlayerQuest quest;
    private UIToggle toggle;
    private int questIndex;

    private void Start()
    {
        base.Start();
        toggle = GetComponent<UIToggle>();
        EventDelegate.Set(toggle.onChange, OnClick);
    }

    public void SetQuest(PlayerQuest q, int index, bool activate)
    {
        if (q != null)
        {
            if (activate)
            {
                Activate();
            }

            quest = q;
            questIndex = index;
            gameObject.SetActive(true);
            spinner.Show();
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                ImageProxy.GetImage(q.icon_url, OnImageLoaded);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnImageLoaded(UnityEngine.Texture tex, string url)
    {
        icon.mainTexture = tex;
        spinner.Hide();
    }

    protected override string GetTooltipText()
    {
        if (quest != null)
        {
            return quest.name;
        }

        return string.Empty;
    }

    private void OnClick()
    {
        if (listener != null && quest != null && toggle.value)
        {
            listener(questIndex);
        }
    }

    private void Activate()
    {
        if (toggle == null)
        {
            toggle = GetComponent<UIToggle>();
        }

        toggle.value = true;
    }
}
