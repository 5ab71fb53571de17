/*
 * Drives a modal quest window that shows player quests one at a time with a staged reveal and lets
 * the player page through them, skip an unlockable quest for a price, or share a completed one.
 * OnShow resets the view and picks a view mode from its parameter. Then either Update requests the
 * quest list from the game interface, or SetData supplies a single quest, and both paths go
 * through SetQuests and SetQuest. Each frame, Update advances a chain of timers: speech bubble
 * fade, letter-by-letter text, requirement rows one by one, then rewards, plus bounce animations
 * for the badge and check mark. OnHide saves a quest id in player prefs, and SetQuests uses it to
 * choose the opening quest next time.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

public class QuestController : UnityEngine.MonoBehaviour, IModalWindow
{
    /// <summary>
    /// Seconds for the speech bubble to go from transparent to opaque; also the divisor that turns
    /// the remaining time into alpha.
    /// </summary>
    private const float FADE_SPEECHBUBBLE = 1f;
    /// <summary>
    /// Upper limit in seconds for the text reveal; with FADE_PER_WORD, 12 words take 1.2 s and 40
    /// words are capped at 2.5 s.
    /// </summary>
    private const float MAX_FADE_TEXT = 2.5f;
    private const float FADE_PER_WORD = 0.1f;
    /// <summary>
    /// Seconds each requirement row gets before the next one appears, so 4 rows take 2 s.
    /// </summary>
    private const float FADE_REQUIRE = 0.5f;
    /// <summary>
    /// Duration in seconds of the badge bounce-and-spin animation in NEW view.
    /// </summary>
    private const float NEW_TIME = 1f;
    /// <summary>
    /// Duration in seconds of the check mark bounce in COMPLETED view.
    /// </summary>
    private const float CHECK_TIME = 1f;
    /// <summary>
    /// PlayerPrefs key where OnHide stores the quest id that SetQuests looks for when choosing the
    /// first quest to show.
    /// </summary>
    private const string PREF_KEY = "TFC_lastQuestId";
    /// <summary>
    /// Set in OnShow: COMPLETED for param 1, NEW for param 2, otherwise DEFAULT. DEFAULT skips the
    /// timed reveal and shows the navigation controls.
    /// </summary>
    private ViewType viewType;

    public enum ViewType
    {
        NEW,
        COMPLETED,
        DEFAULT
    }

    /// <summary>
    /// Awake builds exactly this many reward and requirement rows, and SetQuest fills at most that
    /// many.
    /// </summary>
    private const int NUM_REWARDS = 3;
    private const int NUM_REQUIREMENTS = 8;
    private const int NUM_ICONS = 7;
    public UILabel questName;
    public UILabel questDescription;
    public UITexture characterImage;
    public Spinner spinner;
    public UISprite speechBubble;
    public ColorButton btnSkip;
    public UnityEngine.GameObject prefabQuestRewardItem;
    public QuestRewardGrid rewardGrid;
    public UnityEngine.GameObject prefabQuestItem;
    public QuestGrid requirementGrid;
    public UnityEngine.GameObject prefabQuestIcon;
    public UIGrid iconGrid;
    public BackgroundLabel newBadge;
    public UIParticleSource rewardParticles;
    public UISprite check;
    public UISprite headerIcon;
    public UIButton btnShare;
    public UIToggle cbShare;
    public UnityEngine.GameObject invisibleComponents;
    public UnityEngine.GameObject navigationComponents;
    public UILabel questIndex;
    public UIButton btnNavigateLeft;
    public UIButton btnNavigateRight;
    public UIScrollView scrollView;
    public UIButton btnClose;

    /// <summary>
    /// Hidden only in NEW view, by SetNavigation.
    /// </summary>
    [UnityEngine.SerializeField] private UnityEngine.GameObject textBackground;

    /// <summary>
    /// Set in OnShow just before cbShare.value is assigned, so OnToggleShare ignores the first
    /// change, which that assignment may raise, instead of treating it as the player's choice.
    /// </summary>
    private bool isInitialTrigger;
    /// <summary>
    /// Becomes true once rewards are shown at the end of the requirement stage; it gates the
    /// close-quest tutorial hint.
    /// </summary>
    private bool isTextVisible;

    /// <summary>
    /// -1 means no quest is selected.
    /// </summary>
    private int currentIndex = -1;

    /// <summary>
    /// Unrevealed text is written in this white tint and revealed text in colorText. The full
    /// string is always laid out, so line breaks do not move while letters appear.
    /// </summary>
    private UnityEngine.Color colorBack = new UnityEngine.Color32(255, 255, 255, 255);
    private UnityEngine.Color colorText = new UnityEngine.Color32(66, 33, 11, 255);

    /// <summary>
    /// Summed drag of the first touch; a horizontal total beyond 50 pixels counts as a swipe.
    /// </summary>
    private UnityEngine.Vector2 touchDistance = UnityEngine.Vector2.zero;

    private FishingClubInterface _interface;
    /// <summary>
    /// needsLoading asks Update to fetch the list; isLoading keeps a second request from starting
    /// while one is pending.
    /// </summary>
    private bool isLoading;
    private bool needsLoading;
    private PlayerQuest[] quests;
    private QuestRewardItem[] rewardItems;
    private QuestItem[] questItems;
    private PlayerQuest overrideQuest;

    /// <summary>
    /// Countdown timers in seconds, decremented in Update. Each stage starts when the one before
    /// reaches zero: tFadeSpeech, then tText, then tReq, then rewards. tNew and tCheck run on their
    /// own.
    /// </summary>
    private float tFadeSpeech;
    private float tText;
    private string questText;
    private float tReq;
    /// <summary>
    /// Full length of the requirement stage, kept so elapsed time can be computed as reqTime -
    /// tReq.
    /// </summary>
    private float reqTime;
    private float tNew;
    private float tRewards;
    /// <summary>
    /// Index of the last requirement row shown; SetQuest resets it to -1 so row 0 counts as a
    /// change.
    /// </summary>
    private int lastStep;
    /// <summary>
    /// Authored scales captured in Awake; the bounce factors multiply these.
    /// </summary>
    private float baseScale;
    private float tCheck;
    private float checkScale;
    private int lastQuestId;
    /// <summary>
    /// Full length of the current text reveal, kept to compute progress while tText counts down.
    /// </summary>
    private float fadeText;
    private ModalController mc;
    /// <summary>
    /// After one swipe, further movement is ignored until all touches end.
    /// </summary>
    private bool waitForTouchRelease;

    /// <summary>
    /// Builds the fixed pools of reward and requirement rows once and hides them; SetQuest only
    /// fills and toggles these objects.
    /// </summary>
    private void Awake()
    {
        mc = GetComponent<ModalController>();

        lastQuestId = -1;
        _interface = FishingClubInterface.GetInstance();
        rewardItems = new QuestRewardItem[NUM_REWARDS];
        for (var i = 0; i < NUM_REWARDS; i++)
        {
            var rewardObject = Instantiate(prefabQuestRewardItem);
            var t = rewardObject.transform;
            // Local scale is read before reparenting and written back after. Assigning
            // Transform.parent keeps world scale, which would otherwise change the local scale
            // under the grid.
            var scale = t.localScale;
            t.parent = rewardGrid.transform;
            t.localScale = scale;
            rewardItems[i] = rewardObject.GetComponent<QuestRewardItem>();
            rewardObject.name = "re" + i;
        }

        rewardGrid.Reposition();
        for (var i = 0; i < NUM_REWARDS; i++)
        {
            rewardItems[i].gameObject.SetActive(false);
        }

        questItems = new QuestItem[NUM_REQUIREMENTS];
        for (var i = 0; i < NUM_REQUIREMENTS; i++)
        {
            var rowObject = Instantiate(prefabQuestItem);
            var t = rowObject.transform;
            var scale = t.localScale;
            t.parent = requirementGrid.transform;
            t.localScale = scale;
            questItems[i] = rowObject.GetComponent<QuestItem>();
            // QuestGrid.Reposition finds rows by the names r0 to r7, which sets their order.
            rowObject.name = "r" + i;

            // Stretches each row to the grid's left edge (relative 0) and right edge (relative 1),
            // with no offset.
            var widget = rowObject.GetComponent<UIWidget>();
            widget.leftAnchor = new UIRect.AnchorPoint {target = requirementGrid.transform};
            widget.leftAnchor.Set(0f, 0f);
            widget.rightAnchor = new UIRect.AnchorPoint {target = requirementGrid.transform};
            widget.rightAnchor.Set(1f, 0f);
        }

        requirementGrid.Reposition();
        for (var i = 0; i < NUM_REQUIREMENTS; i++)
        {
            questItems[i].gameObject.SetActive(false);
        }

        btnSkip.gameObject.SetActive(false);
        btnSkip.tooltip = Localization.Get("tooltip_skipQuest");

        speechBubble.alpha = 0f;

        baseScale = newBadge.transform.localScale.x;
        checkScale = check.transform.localScale.x;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Works in one of two modes. While needsLoading is set, it requests the quest list once;
    /// otherwise it handles swipes and advances the reveal timers. The skip button state is
    /// refreshed every frame in both modes.
    /// </summary>
    private void Update()
    {
        if (needsLoading)
        {
            if (!isLoading)
            {
                // Set before the request so that frames running before the callback do not start
                // another one.
                isLoading = true;
                LoadAnim.GetInstance().Show();
                _interface.GetQuests(
                    MonoSingleton<ConfigController>.GetInstance().CurrentSpot,
                    delegate (PlayerQuest[] _quests)
                    {
                        LoadAnim.GetInstance().Hide();
                        needsLoading = false;
                        isLoading = false;
                        // An empty result does not apply any list; only an information box is
                        // shown, and its button click reaches OnMessageBoxClick on this object.
                        if (_quests.Length == 0)
                        {
                            UIController.GetInstance().ShowMessageBox(
                                MessageBoxController.Type.INFORMATION,
                                Localization.Get("noQuestsAvailable"),
                                new[] {0},
                                new[] {MessageBoxController.ButtonType.GREEN},
                                new[] {Localization.Get("ok_UC")},
                                gameObject);
                        }
                        else
                        {
                            SetQuests(_quests);
                        }
                    });
            }
        }
        else
        {
            // With no quests there is nothing to animate or navigate.
            if (quests == null || quests.Length == 0)
            {
                return;
            }

            // Swipes count only while this modal is active. A leftward total (negative x) moves to
            // the next quest and a rightward one to the previous, within the ends of the list.
            if (UnityEngine.Input.touchCount > 0 && mc != null && mc.isActive)
            {
                if (!waitForTouchRelease)
                {
                    var touch = UnityEngine.Input.GetTouch(0);
                    touchDistance += touch.deltaPosition;
                    if (UnityEngine.Mathf.Abs(touchDistance.x) > 50)
                    {
                        if (touchDistance.x < 0 && quests != null && currentIndex < quests.Length - 1)
                        {
                            OnClickRight();
                        }
                        else if (touchDistance.x > 0 && quests != null && currentIndex > 0)
                        {
                            OnClickLeft();
                        }

                        // One page per gesture: the total is cleared and input is ignored until
                        // the else branch sees no touches.
                        touchDistance = UnityEngine.Vector2.zero;
                        waitForTouchRelease = true;
                    }
                }
            }
            else
            {
                touchDistance = UnityEngine.Vector2.zero;
                waitForTouchRelease = false;
            }

            // Alpha rises from 0 to 1 as tFadeSpeech counts down. In DEFAULT view the timer is cut
            // to zero in the same frame, so the bubble appears at once.
            if (tFadeSpeech > 0)
            {
                tFadeSpeech = UnityEngine.Mathf.Max(0f, tFadeSpeech - UnityEngine.Time.deltaTime);
                if (viewType == ViewType.DEFAULT)
                {
                    tFadeSpeech = 0f;
                }

                speechBubble.alpha = 1f - tFadeSpeech / FADE_SPEECHBUBBLE;

                // When the bubble is fully shown, the text reveal length is set from the number of
                // space-separated words in questText.
                if (tFadeSpeech == 0)
                {
                    var wordCount = questText.Split(new[] {' '}).Length;
                    fadeText = tText = UnityEngine.Mathf.Min(MAX_FADE_TEXT, wordCount * FADE_PER_WORD);
                }
            }
            
            if (tText > 0)
            {
                tText = UnityEngine.Mathf.Max(0f, tText - UnityEngine.Time.deltaTime);
                if (viewType == ViewType.DEFAULT)
                {
                    tText = 0f;
                }

                // letter is the index of the last revealed character: elapsed time divided by time
                // per character. With fadeText 1.2 s, 60 characters (0.02 s each) and 0.5 s
                // elapsed, letter is 25, so characters 0 to 25 get colorText and the rest white.
                var letter = UnityEngine.Mathf.FloorToInt((fadeText - tText) / (fadeText / questText.Length));
                var result = "[" + NGUIText.EncodeColor(colorText) + "]" +
                             questText.Substring(0, UnityEngine.Mathf.Min(questText.Length, letter + 1));
                // The white tail is added only while characters remain unrevealed; when tText
                // reaches 0, letter equals the text length.
                if (letter < (questText.Length - 1))
                {
                    result += "[" + NGUIText.EncodeColor(colorBack) + "]" + questText.Substring(letter + 1);
                }

                questDescription.text = MonoSingleton<ConfigController>.GetInstance().FormatDescription(result);

                // Text finished. DEFAULT view shows all requirement rows at once; other views
                // start the requirement stage and play its sound.
                if (tText == 0)
                {
                    scrollView.ResetPosition();
                    if (viewType == ViewType.DEFAULT)
                    {
                        for (var i = 0; i < quests[currentIndex].quest_requirements.Length; i++)
                        {
                            questItems[i].Show(viewType);
                        }
                    }
                    else
                    {
                        reqTime = tReq = quests[currentIndex].quest_requirements.Length * FADE_REQUIRE;
                        StartCoroutine(PlaySound("SoundBundleIngame/new_quest_3.wav"));
                    }
                }
            }

            if (tReq > 0)
            {
                tReq = UnityEngine.Mathf.Max(0f, tReq - UnityEngine.Time.deltaTime);
                // step is the row for the elapsed time, capped at the last row: with reqTime 2 s
                // and 0.7 s elapsed, step is 1. A row's Show is called when step first moves onto
                // it.
                var step = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt((reqTime - tReq) / FADE_REQUIRE),
                    quests[currentIndex].quest_requirements.Length - 1);
                if (step != lastStep)
                {
                    questItems[step].Show(viewType);
                    lastStep = step;
                }

                // Requirements done: rewards are revealed, and the grid is told whether the view
                // is COMPLETED, which also plays the completion sound. isTextVisible then allows
                // the tutorial hint.
                if (tReq == 0)
                {
                    rewardGrid.Show(rewardParticles, (viewType == ViewType.COMPLETED));
                    if (viewType == ViewType.COMPLETED)
                    {
                        StartCoroutine(PlaySound("SoundBundleIngame/new_quest_4.wav"));
                    }
                    isTextVisible = true;
                }
            }

            // pct goes from 0 to 1 over NEW_TIME. For the first 40% (1/2.5) the scale grows
            // quadratically from 0 to 2.5 times; it then eases back to 1. For example, pct 0.2
            // gives 0.5² × 2.5 = 0.625, and pct 0.7 gives 0.5² × 1.5 + 1 = 1.375.
            if (tNew > 0)
            {
                tNew = UnityEngine.Mathf.Max(0f, tNew - UnityEngine.Time.deltaTime);

                const float maxBounce = 2.5f;
                var b = 1f / maxBounce;
                var factor = 0f;

                var pct = 1f - tNew / NEW_TIME;
                if (pct < b)
                {
                    factor = UnityEngine.Mathf.Pow(pct / b, 2) * maxBounce;
                }
                else
                {
                    factor = UnityEngine.Mathf.Pow(1f - (pct - b) / (1f - b), 2) * (maxBounce - 1f) + 1f;
                }

                newBadge.transform.localScale = factor * UnityEngine.Vector3.one * baseScale;

                // At the same time the badge spins three full turns around z.
                newBadge.transform.localEulerAngles = new UnityEngine.Vector3(
                    newBadge.transform.localEulerAngles.x,
                    newBadge.transform.localEulerAngles.y,
                    UnityEngine.Mathf.Lerp(0, 360f * 3f, pct));
            }

            // Same bounce curve for the check mark over CHECK_TIME, without spinning.
            if (tCheck > 0)
            {
                tCheck = UnityEngine.Mathf.Max(0f, tCheck - UnityEngine.Time.deltaTime);

                var maxBounce = 2.5f;
                var b = 1f / maxBounce;
                var factor = 0f;

                var pct = 1f - tCheck / CHECK_TIME;
                if (pct < b)
                {
                    factor = UnityEngine.Mathf.Pow(pct / b, 2) * maxBounce;
                }
                else
                {
                    factor = UnityEngine.Mathf.Pow(1f - (pct - b) / (1f - b), 2) * (maxBounce - 1f) + 1f;
                }

                check.transform.localScale = factor * UnityEngine.Vector3.one * checkScale;
            }

            // The close-quest hint appears only when that tutorial event is active and no other is
            // showing, this modal is on top, the reveal has finished, and the view is NEW; the
            // finger points at the close button.
            var tutorial = Tutorial.GetInstance();
            if (TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.MT_CLOSE_QUEST) && isTextVisible &&
                tutorial.GetCurrentEvent() == TutorialEvent.TEvent.NONE &&
                UIController.GetInstance().GetCurrentModalView() == mc && viewType == ViewType.NEW)
            {
                tutorial.ShowEvent(TutorialEvent.TEvent.MT_CLOSE_QUEST);
                tutorial.SetFinger(TutorialHand.State.TAP, btnClose.transform.position, 360f - 45f, null);
            }
        }

        // Skip is visible for an unlockable quest at a valid index outside COMPLETED view. It is
        // clickable only when all reveal timers are idle, no load is pending and the modal is
        // active.
        btnSkip.gameObject.SetActive(viewType != ViewType.COMPLETED && quests != null && currentIndex >= 0 &&
                                     currentIndex < quests.Length && quests[currentIndex].unlockable);
        btnSkip.SetEnabled(tReq == 0 && tText == 0 && tFadeSpeech == 0 && !isLoading && mc.isActive);
    }

    /// <summary>
    /// Applies a fetched or supplied list and opens it on the saved quest id if it is in the list,
    /// otherwise on the first quest. A saved id found at position 3 opens index 3; an unknown id
    /// leaves index 0.
    /// </summary>
    private void SetQuests(PlayerQuest[] _quests)
    {
        quests = _quests;
        // An empty list gives index -1, so no quest is set and SetNavigation disables both arrows.
        currentIndex = quests.Length <= 0 ? -1 : 0;
        lastQuestId = UnityEngine.PlayerPrefs.GetInt(PREF_KEY, -1);
        if (currentIndex > -1)
        {
            if (lastQuestId != -1)
            {
                var i = 0;
                foreach (var q in quests)
                {
                    if (q.quest_id == lastQuestId)
                    {
                        currentIndex = i;
                        break;
                    }

                    i++;
                }
            }

            SetQuest(currentIndex);
        }

        SetNavigation();
    }

    /// <summary>
    /// Shows the paging controls only in DEFAULT view and enables each arrow only when there is a
    /// neighbour on that side.
    /// </summary>
    private void SetNavigation()
    {
        navigationComponents.SetActive(viewType == ViewType.DEFAULT);
        textBackground.SetActive(viewType != ViewType.NEW);
        SetIndex();

        btnNavigateLeft.isEnabled = currentIndex > 0;
        btnNavigateRight.isEnabled = currentIndex < quests.Length - 1;
    }

    /// <summary>
    /// Steps back one quest, for the left arrow or a rightward swipe; after moving left a next
    /// quest always exists, so the right arrow is enabled.
    /// </summary>
    public void OnClickLeft()
    {
        SetQuest(currentIndex - 1);
        btnNavigateLeft.isEnabled = currentIndex > 0;
        btnNavigateRight.isEnabled = true;
        SetIndex();
    }

    /// <summary>
    /// Steps forward one quest, for the right arrow or a leftward swipe; after moving right a
    /// previous quest exists, so the left arrow is enabled.
    /// </summary>
    public void OnClickRight()
    {
        SetQuest(currentIndex + 1);
        btnNavigateRight.isEnabled = currentIndex < quests.Length - 1;
        btnNavigateLeft.isEnabled = true;
        SetIndex();
    }

    /// <summary>
    /// Shows a 1-based position: index 2 of 5 quests reads as the label followed by 3/5.
    /// </summary>
    private void SetIndex()
    {
        questIndex.text = Localization.Get("quest_UC") + " " + (currentIndex + 1) + "/" + quests.Length;
    }

    /// <summary>
    /// Fills the pooled rows for the quest at index and restarts the reveal chain by setting
    /// tFadeSpeech; index -1 clears the view instead. It runs on open and on every page change.
    /// </summary>
    private void SetQuest(int index)
    {
        scrollView.ResetPosition();
        if (index != -1)
        {
            currentIndex = index;
            questName.text = quests[index].name;
            questText =
                MonoSingleton<ConfigController>.GetInstance()
                    .FormatDescription(quests[index].description);

            // Clearing both timers stops any reveal left from the previous quest before the new
            // one starts.
            tText = tFadeSpeech = 0;
            questDescription.text = string.Empty;

            for (int i = 0; i < NUM_REQUIREMENTS; i++)
            {
                if (i < quests[index].quest_requirements.Length)
                {
                    // The second argument alternates by even and odd row; the third is false only
                    // in COMPLETED view.
                    questItems[i]
                        .SetRequirement(quests[index].quest_requirements[i], i % 2 == 0,
                            viewType != ViewType.COMPLETED);
                    questItems[i].gameObject.SetActive(true);
                }
                else
                {
                    questItems[i].gameObject.SetActive(false);
                }
            }

            requirementGrid.Reposition();
            for (var i = 0; i < NUM_REWARDS; i++)
            {
                if (i < quests[index].rewards.Length)
                {
                    rewardItems[i].SetReward(quests[index].rewards[i]);
                    rewardItems[i].gameObject.SetActive(true);
                    // Showing a completed quest logs an analytics source event for each
                    // hard-currency or soft-currency reward, tagged with the quest id; other
                    // reward types are not logged.
                    if (viewType == ViewType.COMPLETED)
                    {
                        if (quests[index].rewards[i].type == Amount.Type.HARDCURRENCY)
                        {
                            TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "GOLDFISH", quests[index].rewards[i].quantity, "quest_reward", quests[index].quest_id.ToString());
                        }
                        else if (quests[index].rewards[i].type == Amount.Type.SOFTCURRENCY)
                        {
                            TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "CASH", quests[index].rewards[i].quantity, "quest_reward", quests[index].quest_id.ToString());
                        }
                    }
                }
                else
                {
                    rewardItems[i].gameObject.SetActive(false);
                }
            }

            rewardGrid.Reposition();
            // In DEFAULT view rewards are shown straight away without particles; other views
            // reveal them in Update after the requirements.
            if (viewType == ViewType.DEFAULT)
            {
                rewardParticles.gameObject.SetActive(false);
                rewardGrid.Show(null, false);
            }

            var questUnlockable = quests[index].unlockable;
            btnSkip.gameObject.SetActive(questUnlockable && viewType == ViewType.DEFAULT);
            btnSkip.SetEnabled(questUnlockable);

            // The spinner stays until OnCharacterLoaded runs. The avatar is requested only while
            // this object is active.
            spinner.Show();
            if (gameObject.activeSelf)
            {
                ImageProxy.GetImage(quests[index].mobile_avatar_url, OnCharacterLoaded);
            }

            tFadeSpeech = FADE_SPEECHBUBBLE;
        }
        else
        {
            spinner.Hide();
            questName.text = string.Empty;
            questDescription.text = string.Empty;
            // A near-zero scale hides the portrait without deactivating it; OnCharacterLoaded sets
            // the scale back to 1.
            characterImage.cachedTransform.localScale = UnityEngine.Vector3.one * 0.0001f;
            btnNavigateRight.isEnabled = false;
            btnNavigateLeft.isEnabled = false;

            for (int i = 0; i < rewardItems.Length; i++)
            {
                rewardItems[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < NUM_REQUIREMENTS; i++)
            {
                questItems[i].gameObject.SetActive(false);
            }
        }

        lastStep = -1;
    }

    /// <summary>
    /// Callback for the avatar request: sets the texture, makes the portrait visible again and
    /// hides the spinner.
    /// </summary>
    private void OnCharacterLoaded(UnityEngine.Texture tex, string url)
    {
        characterImage.mainTexture = tex;
        characterImage.cachedTransform.localScale = UnityEngine.Vector3.one;
        spinner.Hide();
    }

    public bool HasSign()
    {
        return false;
    }

    /// <summary>
    /// Resets the window each time it opens. An empty param array makes Update fetch the list. A
    /// param[0] of 1 opens COMPLETED view with the jingle and check bounce; 2 opens NEW view with
    /// the badge bounce and sounds. Any non-empty param leaves needsLoading off, so quests have to
    /// come from SetData.
    /// </summary>
    public void OnShow(int[] param)
    {
        this.isTextVisible = false;
        speechBubble.alpha = 0f;

        foreach (var qri in rewardItems)
        {
            qri.gameObject.SetActive(false);
        }

        rewardGrid.Clear();
        UIController.GetInstance().SetSign(mc, SignController.State.QUESTS);
        needsLoading = param.Length == 0;
        isLoading = false;
        // Clears the texts and hides all rows before the view mode is chosen.
        SetQuest(-1);
        iconGrid.gameObject.SetActive(false);
        currentIndex = -1;
        viewType = ViewType.DEFAULT;

        if (param.Length > 0 && param[0] == 1)
        {
            viewType = ViewType.COMPLETED;
            StartCoroutine(PlayCompletedJingle());
            tCheck = CHECK_TIME;
            check.alpha = 1f;
            questName.color = check.color;
        }
        else
        {
            questName.color = UnityEngine.Color.white;
            check.alpha = 0f;
        }

        // The title colour and check alpha set here are the final values for every view.
        questName.color = new UnityEngine.Color(67f / 255f, 41f / 255f, 24f / 255f);
        check.alpha = (viewType == ViewType.COMPLETED) ? 1f : 0f;

        if (param.Length > 0 && param[0] == 2)
        {
            viewType = ViewType.NEW;
            tNew = NEW_TIME;
            newBadge.transform.localScale = UnityEngine.Vector3.one * 0.0001f;
            newBadge.gameObject.SetActive(true);
            StartCoroutine(PlaySound("SoundBundleIngame/new_quest_2.wav"));
            StartCoroutine(PlaySound("SoundBundleIngame/new_quest_1.wav"));
        }
        else
        {
            newBadge.gameObject.SetActive(false);
        }

        // Share toggle and share button appear only in COMPLETED view.
        cbShare.gameObject.SetActive(viewType == ViewType.COMPLETED);
        isInitialTrigger = true;
        cbShare.value = MonoSingleton<ConfigController>.GetInstance().shareQuests;
        btnShare.gameObject.SetActive(viewType == ViewType.COMPLETED);
    }

    /// <summary>
    /// Coroutine that loads a clip from the asset bundle by path and, once it has loaded, plays it
    /// on the sound-effect channel with loop off at volume 1.
    /// </summary>
    private System.Collections.IEnumerator PlaySound(string s)
    {
        yield return StartCoroutine(
            MonoSingleton<AssetBundleController>.GetInstance().LoadAsset(s, delegate (UnityEngine.Object obj)
                {
                    AudioController.GetInstance()
                        .PlaySound(
                            AudioController.Channel.SoundEffect, (UnityEngine.AudioClip) obj, false, 1f);
                }));
    }

    /// <summary>
    /// Coroutine that loads the completion clip and plays it as a jingle with loop off.
    /// </summary>
    private System.Collections.IEnumerator PlayCompletedJingle()
    {
        yield return StartCoroutine(
            MonoSingleton<AssetBundleController>.GetInstance()
                .LoadAsset("SoundBundleIngame/quest_completed.wav", delegate (UnityEngine.Object obj)
                    {
                        AudioController.GetInstance().PlayJingle((UnityEngine.AudioClip) obj, false);
                    }));
    }

    /// <summary>
    /// Runs on close: refreshes the wallet, saves the share setting, posts a completed quest if
    /// sharing is on, then saves the quest id to reopen. DEFAULT keeps the quest being viewed. NEW
    /// keeps the new quest and adds it to the tutorial's running quests. COMPLETED removes it and
    /// clears the saved id if it matched.
    /// </summary>
    public void OnHide()
    {
        this._interface.UpdateWalletAfterClaim();

        if (viewType == ViewType.COMPLETED)
        {
            MonoSingleton<ConfigController>.GetInstance().shareQuests = cbShare.value;
            MonoSingleton<ConfigController>.GetInstance().SaveSettings();

            if (cbShare.value)
            {
                // If the post reports missing permission, a Facebook login asking for
                // publish_actions starts, and OnPermissionAuth handles the result.
                _interface.PostQuest(quests[0].quest_id, delegate(bool success, bool needs_permission)
                {
                    if (needs_permission)
                    {
                        var wants = new List<string>();
                        wants.Add("publish_actions");
                        FB.LogInWithPublishPermissions(wants, OnPermissionAuth);
                    }
                });
            }
        }
        else if (viewType == ViewType.DEFAULT && quests != null && quests.Length > 0 && currentIndex != -1 &&
                 currentIndex < quests.Length)
        {
            lastQuestId = quests[currentIndex].quest_id;
        }

        var tutorialController = TutorialController.GetInstance();
        if (viewType == ViewType.COMPLETED)
        {
            tutorialController.RemoveRunningQuest(quests[0].quest_id);
            if (lastQuestId == quests[0].quest_id)
            {
                lastQuestId = -1;
            }
        }
        else if (viewType == ViewType.NEW)
        {
            tutorialController.AddRunningQuest(quests[0].quest_id);
            lastQuestId = quests[0].quest_id;
        }

        // Saved even when -1, which makes SetQuests fall back to the first quest.
        UnityEngine.PlayerPrefs.SetInt(PREF_KEY, lastQuestId);
        UnityEngine.PlayerPrefs.Save();

        TutorialController.GetInstance().ConfirmEvent(TutorialEvent.TEvent.MT_CLOSE_QUEST);
    }

    /// <summary>
    /// Handles the permission login. An error or no login shows a generic error. A token without
    /// publish_actions shows a note that the permission is needed. Otherwise the first quest is
    /// posted again and the result is ignored.
    /// </summary>
    private void OnPermissionAuth(ILoginResult result)
    {
        var showError = false;
        if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
        {
            showError = true;
        }
        else
        {
            var token = AccessToken.CurrentAccessToken;
            var hasPublishActions = false;
            if (token != null)
            {
                foreach (var perm in token.Permissions)
                {
                    if (perm == "publish_actions")
                    {
                        hasPublishActions = true;
                        break;
                    }
                }
            }

            if (!hasPublishActions)
            {
                UIController.GetInstance()
                    .ShowMessageBox(
                        MessageBoxController.Type.INFORMATION,
                        Localization.Get("permission_necessary_publish"),
                        new[] {0},
                        new[] {MessageBoxController.ButtonType.GREEN},
                        new[] {Localization.Get("ok_UC")},
                        null,
                        NGUIText.Alignment.Center);
            }
            else
            {
                _interface.PostQuest(quests[0].quest_id, delegate(bool success, bool needs_permission) { });
            }
        }

        if (showError)
        {
            UIController.GetInstance()
                .ShowMessageBox(
                    MessageBoxController.Type.INFORMATION,
                    Localization.Get("error_occured"),
                    new[] {0},
                    new[] {MessageBoxController.ButtonType.GREEN},
                    new[] {Localization.Get("ok_UC")},
                    null,
                    NGUIText.Alignment.Center);
        }
    }

    /// <summary>
    /// Takes a single quest to display. viewType is already set by OnShow, so COMPLETED view logs a
    /// completion event with the quest id first. needsLoading is cleared so Update does not fetch.
    /// </summary>
    public void SetData(TFCGameObject data)
    {
        if (viewType == ViewType.COMPLETED)
        {
            TheFishingClub.Analytics.Analytics.CustomEvent($"Quest:QuestCompleted:{((PlayerQuest) data).quest_id:d}");
        }
        SetQuests(new[] {(PlayerQuest) data});
        needsLoading = false;
    }

    /// <summary>
    /// Changes quest only for a different index, so choosing the current one does not restart its
    /// reveal.
    /// </summary>
    private void OnClickIcon(int index)
    {
        if (index != currentIndex)
        {
            SetQuest(index);
        }
    }

    /// <summary>
    /// For the skip button, builds the price text from the first unlock price and asks for
    /// confirmation; the answer arrives in OnMessageBoxClick. N0 uses group separators and no
    /// decimals in the configured culture, so 12500 gold might read as 12,500 (gold).
    /// </summary>
    private void OnColorButtonClick(ColorButton btn)
    {
        if (btn == btnSkip)
        {
            #pragma warning disable 618
            string prix = quests[currentIndex].unlock.unlock_price.prices[0].quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
            #pragma warning restore 618
            prix += " " + ((quests[currentIndex].unlock.unlock_price.prices[0].type != Amount.Type.HARDCURRENCY)
                ? "(cash)"
                : "(gold)");
            UIController.GetInstance()
                .ShowMessageBox(
                    MessageBoxController.Type.CONFIRMATION,
                    string.Format(Localization.Get("reallySkipQuest"), prix),
                    new[] {0, 1},
                    new[] {MessageBoxController.ButtonType.RED, MessageBoxController.ButtonType.GREEN},
                    new[] {Localization.Get("no_UC"), Localization.Get("yes_UC")},
                    gameObject);
        }
    }

    /// <summary>
    /// Id 1 is yes in the skip confirmation. If the player can afford it, the modal is deactivated
    /// during the purchase; the callback logs the spend, reactivates the modal, refreshes the
    /// wallet and closes the window. Otherwise the out-of-money modal opens with 0 for hard
    /// currency and 1 for soft. Every click ends with SetNavigation.
    /// </summary>
    private void OnMessageBoxClick(int id)
    {
        if (id == 1)
        {
            if (quests[currentIndex].unlock.unlock_price.can_afford)
            {
                mc.Deactivate();
                _interface.BuyQuestUnlock(
                    MonoSingleton<ConfigController>.GetInstance().CurrentSpot,
                    quests[currentIndex].unlock,
                    delegate(PlayerQuest quest, PlayerQuest[] _quests)
                    {
                        TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Sink, quests[currentIndex].unlock.unlock_price.prices[0].type != Amount.Type.HARDCURRENCY ? "CASH" : "GOLDFISH", quests[currentIndex].unlock.unlock_price.prices[0].quantity, "purchase_unlock", $"quest_{quest.quest_id}");
                        mc.Activate();
                        FishingClubInterface.GetInstance().UpdateWalletAfterClaim();
                        UIController.GetInstance().HideModal();
                    });
            }
            else
            {
                UIController.GetInstance()
                    .ShowModal(
                        "OUT_OF_MONEY",
                        new[] {quests[currentIndex].unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY ? 0 : 1});
            }
        }

        SetNavigation();
    }

    /// <summary>
    /// Ignores the change raised when OnShow assigns the toggle. After that, switching sharing on
    /// without a Facebook login turns the toggle off again and opens the connect-profile modal.
    /// </summary>
    public void OnToggleShare()
    {
        if (isInitialTrigger)
        {
            isInitialTrigger = false;
        }
        else if (cbShare.value && !MonoSingleton<Authentication>.GetInstance().IsFacebookLoggedIn())
        {
            cbShare.value = false;
            UIController.GetInstance().ShowModal("CONNECT_PROFILE");
        }
    }

    /// <summary>
    /// Players logged in to Facebook get a snapshot capture of this window, passing
    /// invisibleComponents; others are sent to connect a profile.
    /// </summary>
    public void OnShareClick()
    {
        if (MonoSingleton<Authentication>.GetInstance().IsFacebookLoggedIn())
        {
            UIController.GetInstance().CaptureSnapshot(invisibleComponents, this, transform);
        }
        else
        {
            UIController.GetInstance().ShowModal("CONNECT_PROFILE");
        }
    }
}
