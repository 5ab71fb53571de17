/*
 * Runs the window shown after a catch. OnShow reads the last catch, bycatch and result from the
 * shared FishingClubInterface. It fills the labels or the info queue, picks the background, share
 * buttons and ad panel, and sends analytics. Update then reveals one info line per step, plays the
 * personal-best badge stamp and letter reveal, blinks the new badge, stops the replay recording
 * after the reveal, and drives a tutorial hint. Share and ad actions deactivate the
 * ModalController and reactivate it when their callbacks return. OnHide saves the share setting
 * and may post the catch to Facebook, asking for publish permission when the post reports it is
 * needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

public class FishCaughtController : MonoBehaviour, IModalWindow
{ 
    private const string AD_ZONE = "rewardedVideoZone";
    /// <summary>
    /// Seconds of the personal-best badge stamp animation. It also sets the reveal particles'
    /// lifetime: 0.5 × 1.125 = 0.5625 s.
    /// </summary>
    private const float STAMP_TIME = .5f;
    /// <summary>
    /// Seconds over which the personal-best text is revealed letter by letter, starting when the
    /// stamp ends.
    /// </summary>
    private const float TEXT_TIME = 1.0f;
    /// <summary>
    /// Seconds between revealed result lines. OnShow sets the whole reveal to (maxStep + 1) ×
    /// SHOW_STEP.
    /// </summary>
    private const float SHOW_STEP = .75f;
    /// <summary>
    /// PlayerPrefs key counting windows opened with a recording available. The new badge blinks
    /// while the stored count is below 5, and sharing a video sets it to 5.
    /// </summary>
    private const string BADGE = "FC_NEWBADGE";

    public Transform[] posHeader;
    public Transform[] posBiggestFish;
    public Transform[] posControls;
    public Transform[] posButtons;
    /// <summary>
    /// Index 0 is used without bycatch and index 1 with bycatch. OnShow activates exactly one of
    /// the first two.
    /// </summary>
    public GameObject[] backgrounds;

    public GameObject goHeader;
    public GameObject goBiggestFish;
    public GameObject goControls;
    public GameObject goButtons;
    public GameObject goBycatch;

    public UILabel fish;
    public UILabel xp;
    public UILabel clubXP;
    public UILabel clubScore;

    public UILabel bycatchName;
    public UILabel bycatchDescription;
    public OfferImage bycatch;

    public UITexture illu;

    public ColorButton btnContinue;

    public BackgroundLabel biggestFish;
    public Color xpDefault;
    public UILabel.Effect defaultStyle;
    public Color xpBoost;
    public UILabel.Effect boostStyle;

    public GameObject elements;

    public UISprite badge;
    public UIParticleSource particlesBiggestText;
    public UIParticleSource particlesBiggestBadgeStars;

    public UIParticleSource textParticles;

    public Spinner illuSpinner;

    public UIButton btnSharePhoto; 
    public UIButton btnShareVideo;
    public UIToggle cbShare;    

    public GameObject invisibleObjects;

    public CurrencyIndicator bycatchCurrency;

    public QuestRewardItem adReward;
    public GameObject panelPlayAd;
    public GameObject panelGotIt;
    public UIButton btnPlayAd;
    [SerializeField] private GameObject adPanel;
    [SerializeField] private UISprite windowBackground;

    [SerializeField] private GameObject newBadge;
    [SerializeField] private GameObject backPhoto;
    [SerializeField] private GameObject backVideo;

    private FishingClubInterface _interface;
    /// <summary>
    /// Written by the ad callback, then handled and reset to NONE by the next Update.
    /// </summary>
    private AdController.Result lastVidResult = AdController.Result.NONE;

    /// <summary>
    /// Remaining seconds of the badge stamp. When it reaches zero, tText starts the letter reveal.
    /// </summary>
    private float tStamp;
    private float tText;
    /// <summary>
    /// Captured in Awake, so the stamp scales relative to the designed badge size and the letter
    /// fade ends on the label's designed color.
    /// </summary>
    private Vector3 badgeScale;
    private string biggestText;
    private Color badgeColor;

    /// <summary>
    /// Last revealed step; -1 before any line has appeared.
    /// </summary>
    private int currentStep;
    /// <summary>
    /// Lines in reveal order: fish name with weight, XP, club XP, club score. The last two are only
    /// filled for club members who earned club XP.
    /// </summary>
    private string[] info;
    /// <summary>
    /// Highest index of info that gets revealed: 1 normally, 3 when club lines exist.
    /// </summary>
    private int maxStep;
    /// <summary>
    /// Countdown of the whole reveal. Zero means every line is shown, and that also opens sharing
    /// and the tutorial hint.
    /// </summary>
    private float tShow;
    private float showTime;
    private ModalController mc;

    /// <summary>
    /// Makes the first OnToggleShare call after OnShow only clear this flag, so it never opens the
    /// connect window.
    /// </summary>
    private bool isInitialTrigger;
    private bool canShare;
    private float newTimer;
    private bool showNew;

    /// <summary>
    /// Seconds left after the reveal before the replay recording is stopped.
    /// </summary>
    private float shareTimer;
    private bool hasRecord;

    void Awake()
    {
        // OnShow and the callbacks rely on _interface and mc being set here. badge and biggestFish
        // must be assigned in the inspector.
        _interface = FishingClubInterface.GetInstance();
        mc = GetComponent<ModalController>();
        badgeScale = badge.cachedTransform.localScale;
        badgeColor = biggestFish.text.color;
    }

    /// <summary>
    /// Returns true at the first equipped item whose gadget type is XPBOOSTER, and false for an
    /// empty list.
    /// </summary>
    private bool IsBoostEquipped()
    {
        foreach (Item i in _interface.equipped_items)
        {
            if (i.item_type.gadget_type == ItemType.GadgetType.XPBOOSTER)
            {
                return true;
            }
        }
        return false;
    }

    public void OnShow(int[] param)
    {
        // Video sharing is offered only when a replay exists and the config enables catch videos.
        // Otherwise the photo share button and its back are shown.
        hasRecord = ReplayController.IsRecordingAvailable && MonoSingleton<ConfigController>.GetInstance().RecordCatchVideo;

        // The counter only advances while a recording is available. So the badge blinks on the
        // first five such windows, stored counts 0 through 4.
        int count = PlayerPrefs.GetInt(BADGE, 0);
        showNew = false;
        if (hasRecord) {
            showNew = count < 5;
            PlayerPrefs.SetInt(BADGE, ++count);
        }

        newBadge.SetActive(false);

        btnSharePhoto.gameObject.SetActive(!hasRecord);
        backPhoto.SetActive(!hasRecord);
        btnShareVideo.gameObject.SetActive(hasRecord);
        backVideo.SetActive(hasRecord);

        // Clears any ad result left from an earlier showing, so Update does not act on it.
        lastVidResult = AdController.Result.NONE;

        bool hasBycatch = _interface.lastBycatchCaught != null && !_interface.lastBycatchCaught.IsEmpty();
        // Enable correct background
        int bgCase = hasBycatch ? 1 : 0;
        // Assumes backgrounds has at least two entries.
        for (int i = 0; i < 2; i++)
        {
            backgrounds[i].SetActive(i == bgCase);
        }

        // The post-to-Facebook checkbox is only visible to players logged in to Facebook.
        cbShare.gameObject.SetActive(Authentication.GetInstance().IsFacebookLoggedIn());

        goBycatch.SetActive(hasBycatch);

        // Labels start empty; Update copies info into them during the reveal.
        info = new string[4];
        fish.text = string.Empty;
        if (hasBycatch)
        {
            Bycatch b = _interface.lastBycatchCaught;
            bycatch.SetImageFromURL(b.item_type.image_url);
            bycatchName.text = b.item_type.name;
            // A BYCATCH-type item shows its reward quantity formatted with the configured culture.
            // Any other type shows its description instead.
            if (b.item_type.type == ItemType.Type.BYCATCH)
            {
                bycatchDescription.text = Localization.Get("yourReward_colon") + " " + b.amount.quantity.ToString("N0", ConfigController.GetInstance().cultureInfo);


                // Every amount type except HARDCURRENCY gets the soft indicator, but the resource
                // event below is only sent for the two currency types.
                bycatchCurrency.SetType(b.amount.type == Amount.Type.HARDCURRENCY ? CurrencyIndicator.Type.HARD : CurrencyIndicator.Type.SOFT);
                if (b.amount.type == Amount.Type.HARDCURRENCY || b.amount.type == Amount.Type.SOFTCURRENCY)
                {
                    TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, b.amount.type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", b.amount.quantity, "bycatch", ConfigController.GetInstance().CurrentSpot.id.ToString());
                }

                // The item type id is zero-padded to three digits, so 7 becomes 007 in the event
                // name.
                TheFishingClub.Analytics.Analytics.CustomEvent("Catch:Bycatch:"+b.item_type_id.ToString("D3"), b.amount.quantity);
            }
            else
            {
                bycatchDescription.text = b.item_type.description;
            }
        }

        TheFishingClub.Analytics.Analytics.CustomEvent("Catch:Fish:"+_interface.lastCatch.fish.fish_type.type+":"+_interface.lastCatch.fish.fish_type.rarity, _interface.lastCatch.fish.weight);
        // The event name carries the current spot id, and the value is the fish weight divided by
        // 1000.
        TheFishingClub.Analytics.Analytics.CustomEvent(string.Format("Catch:Fish:AtSpot:{0:d}", ConfigController.GetInstance().CurrentSpot.id), _interface.lastCatch.fish.weight/1000.0f);

        ConfigController cc = ConfigController.GetInstance();

        info[0] = _interface.lastCatch.fish.fish_type.name  + " (" + ConfigController.GetInstance().GetLocalWeightG(_interface.lastCatch.fish.weight, true) + ")";
        illu.mainTexture = GameController.GetInstance().LastCatchSnapshot;
        illuSpinner.Hide();

        info[1] = "+" + _interface.lastCatchResult.xp.boosted_value.ToString("N0", cc.cultureInfo) + "XP";
        xp.text = string.Empty;
        // Without club lines the reveal has two steps: fish, then XP.
        maxStep = 1;
        clubXP.text = string.Empty;
        clubScore.text = string.Empty;
        // Club XP and score lines are added only for club members whose result has nonzero club
        // XP.
        if (_interface.player.club_member && _interface.lastCatchResult.club_xp != 0)
        {
            info[2] = "+" + _interface.lastCatchResult.club_xp.ToString("N0", cc.cultureInfo) + " " + Localization.Get("clubXP");
            info[3] = "+" + ConfigController.GetInstance().GetLocalWeightG(_interface.lastCatchResult.club_grams, true) + " " + Localization.Get("clubScore");
            maxStep = 3;
        }
        // The badge starts invisible; the stamp started by SetBiggestCatch fades it in.
        badge.alpha = 0.0f;
        biggestFish.SetText(string.Empty);
        if (_interface.lastCatchResult.biggest_catch)
        {
            SetBiggestCatch();
        }
        biggestFish.SetActive(_interface.lastCatchResult.biggest_catch);

        // Any positive boost percent gives both the XP and club XP labels the boost color and
        // effect.
        bool isBoosted = _interface.lastCatchResult.xp.boost_percent > 0;
        xp.color = isBoosted ? xpBoost : xpDefault;
        xp.effectStyle = isBoosted ? boostStyle : defaultStyle;
        clubXP.color = isBoosted ? xpBoost : xpDefault;
        clubXP.effectStyle = isBoosted ? boostStyle : defaultStyle;

        TutorialController.GetInstance().IncFishCount();
        TextNotification.GetInstance().FadeOut();

        currentStep = -1;
        // With maxStep 1 the reveal lasts 1.5 s; with maxStep 3 it lasts 3.0 s.
        tShow = showTime = (maxStep + 1) * SHOW_STEP;

        isInitialTrigger = true;
        cbShare.value = ConfigController.GetInstance().shareCatches;

        AdController adController = AdController.GetInstance();
        // The ad panel needs a configured reward and an ad SDK that is supported, initialized and
        // has an ad ready. When shown, the window grows from 693 to 893 to make room.
        if (_interface.video_ad_reward != null && _interface.video_ad_reward.rewards != null && _interface.video_ad_reward.rewards.Length > 0 && adController.IsSupported() && adController.IsInitialized() && adController.IsAdReady())
        {
            windowBackground.height = 893;
            // Only the first reward is displayed, and HandleVideoResult reports the same entry.
            adReward.SetReward(_interface.video_ad_reward.rewards[0]);
            panelPlayAd.SetActive(true);
            panelGotIt.SetActive(false);
            adPanel.SetActive(true);
        }
        else
        {
            windowBackground.height = 693;
            adPanel.SetActive(false);
            panelPlayAd.SetActive(false);
            panelGotIt.SetActive(false);
        }
    }

    public void OnImageLoaded(Texture tex, string url)
    {
        // Replaces the snapshot with the loaded texture and sets trilinear filtering on it.
        illu.mainTexture = tex;
        illu.mainTexture.filterMode = FilterMode.Trilinear;
        illuSpinner.Hide();
        illu.gameObject.SetActive(true);
    }

    public void OnHide()
    {        
        // The checkbox state is saved on every hide, whether or not a post follows.
        ConfigController.GetInstance().shareCatches = cbShare.value;
        ConfigController.GetInstance().SaveSettings();

        if (cbShare.value && Authentication.GetInstance().IsFacebookLoggedIn())
        {
            // When the post reports a missing permission, publish_actions is requested and
            // OnPermissionAuth retries the post.
            _interface.PostCatch(_interface.lastCatch.fish.id, (success, needs_permission) => {
                if (needs_permission)
                {
                    List<string> perms = new List<string>();
                    perms.Add("publish_actions");
                    FB.LogInWithPublishPermissions(perms, OnPermissionAuth);
                }
            });
        }

        UIController.GetInstance().allowRating = true;
    }

    private void OnPermissionAuth(ILoginResult result)
    {        
        bool error = false;
        // A login error or lost login shows the generic error box. Otherwise the current token's
        // permission list decides between a retry and the permission notice.
        if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
        {
            error = true;
        }
        else
        {
            bool contains = false;

            AccessToken tok = AccessToken.CurrentAccessToken;
            if (tok != null)
            {
                foreach (string s in tok.Permissions)
                {
                    if (s == "publish_actions")
                    {                       
                        contains = true;
                        break;
                    }
                }
            }

            if (!contains)
            {
                UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("permission_necessary_publish"), new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Center);
            }
            else 
            { 
                // The retry ignores its result, so permission is not requested a second time.
                _interface.PostCatch(_interface.lastCatch.fish.id, (success, needs_permission) => { });
            }
        }
        if (error)
        {
            UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("error_occured"), new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Center);
        }
    }

    private void OnRequestPublishActionsPermissionResult(string json)
    {
        // Parses a JSON reply with optional boolean error and granted keys. An error wins, a grant
        // reposts the catch, and anything else shows the permission notice.
        LoadAnim.GetInstance().Hide();

        bool error = false;
        bool granted = false;

        Hashtable response = (Hashtable)JSON.JsonDecode(json);
        if (response.ContainsKey("error"))
        {
            error = (bool)response["error"];
        }
        else if (response.ContainsKey("granted"))
        {
            granted = (bool)response["granted"];
        }
        if (error)
        {
            UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("error_occured"), new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Center);
        }
        else if (granted)
        {
            _interface.PostCatch(_interface.lastCatch.fish.id, (success, needs_permission) => { });
        }
        else
        {
            UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("permission_necessary_publish"), new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Center);
        }
    }

    private void Close()
    {
        // Order: the tutorial step is confirmed, the modal hidden and the next round started, then
        // XP bar updates are allowed again.
        TutorialController.GetInstance().ConfirmFishCaught();
        UIController.GetInstance().HideModal();
        GameController.GetInstance().StartRound();
        UIController.GetInstance().allowXPBarUpdate = true;
    }

    private IEnumerator PlaySound(string s)
    {
        // Loads the clip by bundle path and plays it in the load callback; the coroutine ends once
        // loading finishes.
        yield return StartCoroutine(AssetBundleController.GetInstance().LoadAsset(s, (obj) =>
        {
            AudioController.GetInstance().PlaySound((AudioClip)obj);
        }));
    }

    void OnColorButtonClick(ColorButton cb)
    {
        if (cb == btnContinue)
        {
            Close();
            // A first catch of a fish type opens the album with the player's id and 1. Otherwise
            // the wallet is updated unless CheckSCEvent returns true.
            if (_interface.lastCatchResult.first_type_catch) UIController.GetInstance().ShowModal("ALBUM", new int[] { _interface.player.id, 1 });
            else if(!UIController.GetInstance().CheckSCEvent()) _interface.UpdateWalletAfterClaim();
        }
        // Cleared after any color button click, so the album opens at most once per catch.
        _interface.lastCatchResult.first_type_catch = false;
    }

    public void SetData(TFCGameObject data)
    {

    }

    public bool HasSign()
    { 
        return false;
    }

    /// <summary>
    /// Starts the stamp timer and stores the localized text that Update reveals after it. Particles
    /// are placed 3 units above the label and around the badge.
    /// </summary>
    private void SetBiggestCatch()
    {
        string text = string.Empty;
        text = Localization.Get("personalBest");

        tStamp = STAMP_TIME;
        biggestText = text;
        StartCoroutine(PlaySound("SoundBundleIngame/gut_gemacht.wav"));
        particlesBiggestText.transform.localPosition = new Vector3(biggestFish.text.cachedTransform.localPosition.x, biggestFish.text.cachedTransform.localPosition.y + 3, 0.0f);
        particlesBiggestText.Show();
        // Radius is half the badge size plus 4 with integer halves; a 100×60 badge gives (54, 34).
        particlesBiggestBadgeStars.startRadius = new Vector2(badge.width / 2 + 4, badge.height / 2 + 4);
        particlesBiggestBadgeStars.transform.localPosition = badge.cachedTransform.localPosition;
        particlesBiggestBadgeStars.Show();
    }

    void Update()
    {
        if (lastVidResult != AdController.Result.NONE)
        {
            // Handled here rather than in the ad callback
            HandleVideoResult(lastVidResult);
            lastVidResult = AdController.Result.NONE;
        }

        // Synced every frame because canShare is changed by the reveal end, share clicks and the
        // share dialogue callback.
        btnShareVideo.isEnabled = canShare;

        if (showNew) {
            newTimer += Time.deltaTime;
            float time = 0.6f;
            // Repeat over 1.2 s, so the badge is on for 0.6 s and then off for 0.6 s.
            newBadge.SetActive(Mathf.Repeat(newTimer, time * 2) < time);
        }

        if (tShow > 0.0f)
        {
            tShow = Mathf.Max(0.0f, tShow - Time.deltaTime);
            // The step is elapsed time divided by SHOW_STEP. With maxStep 1, step 1 at 0.75 s
            // shows the fish line and step 2 at 1.5 s the XP line. It never exceeds maxStep + 1,
            // so l is always set.
            int ns = Mathf.FloorToInt((showTime - tShow) / SHOW_STEP);
            if (ns > 0 && ns != currentStep)
            {
                UILabel l = null;
                if (ns == 1) l = fish;
                else if (ns == 2) l = xp;
                else if (ns == 3) l = clubXP;
                else if (ns == 4) l = clubScore;
                l.text = info[ns - 1];
                textParticles.transform.localPosition = l.cachedTransform.localPosition;
                // Offset right by half the printed text width, with the emission radius set to
                // half the printed size.
                textParticles.transform.localPosition += Vector3.right * l.printedSize.x / 2.0f;
                // Hidden first so the emitter restarts for each newly revealed line.
                textParticles.Hide();
                textParticles.lifetime = SHOW_STEP;
                textParticles.particleLifetime = STAMP_TIME * 1.125f;
                textParticles.startRadius = l.printedSize * 0.5f;
                textParticles.Show();
                currentStep = ns;

                StartCoroutine(PlaySound("SoundBundleIngame/fangergebnis.wav"));
            }
            if (tShow == 0.0f)
            {
                // Sharing opens only once the last line appears. With a recording, it is stopped
                // one second later unless a video share stopped it first.
                canShare = hasRecord;
                if (canShare) shareTimer = 1;
            }
        }

        if (shareTimer > 0) {
            shareTimer = Mathf.Max(0.0f, shareTimer - Time.deltaTime);
            if (shareTimer == 0) ReplayController.StopRecording();
        }

        // After the reveal, the continue-fishing hint is shown when that event is active, no other
        // event is showing and this modal is on top. It is hidden again when another modal covers
        // this one.
        if(tShow == 0.0f)
        {
            TutorialController tc = TutorialController.GetInstance();
            Tutorial tut = Tutorial.GetInstance();
            if(tc.IsEventActive(TutorialEvent.TEvent.MT_CONTINUE_FISHING) && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE && UIController.GetInstance().GetCurrentModalView() == mc)
            {
                tut.ShowEvent(TutorialEvent.TEvent.MT_CONTINUE_FISHING);
            }
            if (tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_CONTINUE_FISHING && UIController.GetInstance().GetCurrentModalView() != mc)
            {                
                tut.HideEvent();
            }
        }

        Color c;
        string s;
        if (tStamp > 0.0f)
        {
            tStamp = Mathf.Max(tStamp - Time.deltaTime, 0.0f);
            // Ease-out over the stamp. At the start t = 1 (alpha 0, scale 6, 720°); at the
            // midpoint t = 0.75 (alpha 0.25, scale 4.75, 360°); at the end t = 0 (alpha 1, scale
            // 1, 0°).
            float t = 1.0f - Mathf.Pow(1 - tStamp / STAMP_TIME, 2);
            badge.alpha = 1.0f - t;
            float scale = 1.0f + 5 * t;
            badge.cachedTransform.localScale = badgeScale * scale;
            badge.cachedTransform.localEulerAngles = new Vector3(0.0f, 0.0f, 720.0f * tStamp / STAMP_TIME);
            if (tStamp == 0.0f)
            {
                // The letter reveal only begins after the stamp lands.
                tText = TEXT_TIME;
                particlesBiggestBadgeStars.StopEmitting();
            }
        }
        if (tText > 0.0f)
        {
            tText = Mathf.Max(tText - Time.deltaTime, 0.0f);
            float t = 1.0f - tText / TEXT_TIME;
            s = biggestText;
            string bb = string.Empty;
            // For a 10-letter text at t = 0.35, len is 3. Letters 0–2 get the final color and
            // letter 3 is halfway from white, since Repeat(0.35, 0.1) = 0.05 of 0.1. Later letters
            // are left out.
            int len = (int)(t * s.Length);
            float letterTime = Mathf.Repeat(t, 1.0f / s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (i <= len)
                {
                    c = (i < len ? badgeColor : Color.Lerp(Color.white, badgeColor, letterTime / (1.0f / s.Length)));
                    // NGUI packs color as RGBA, so the first six hex digits give the RRGGBB color
                    // tag that NGUI markup expects.
                    string hex = NGUIMath.ColorToInt(c).ToString("X8").Substring(0, 6);
                    bb += "[" + hex + "]" + s.Substring(i, 1);
                }
            }
            biggestFish.SetText(bb);
            // Keeps the particles at the right edge of the text printed so far.
            particlesBiggestText.transform.localPosition = new Vector3(biggestFish.text.cachedTransform.localPosition.x + biggestFish.text.printedSize.x, biggestFish.text.cachedTransform.localPosition.y, 0.0f);
            if (tText == 0.0f)
            {
                particlesBiggestText.Hide();
            }
        }
    }

    public void OnShareClickVideo() {
        // Blocks repeat clicks until OnCloseShareDialogue sets canShare again from whether a
        // recording still exists.
        if (!canShare) return; else canShare = false;
        shareTimer = 0;
        Tutorial.GetInstance().HideEvent();
        mc.Deactivate();
        // A stored count of 5 stops the new badge in later windows.
        PlayerPrefs.SetInt(BADGE, 5);
        newBadge.SetActive(false);
        showNew = false;
        // Zeroing shareTimer above keeps Update from stopping the recording a second time.
        ReplayController.StopRecording();
        ReplayController.ShowShareDialogue(OnCloseShareDialogue);

        TheFishingClub.Analytics.Analytics.CustomEvent("ShareVideo", null);
    }

    public void OnShareClickPhoto()
    {
        Tutorial.GetInstance().HideEvent();
        mc.Deactivate();

        // Logged-in players go to CaptureSnapshot with invisibleObjects, this component and its
        // transform. Others are sent to the connect-profile window.
        TheFishingClub.Analytics.Analytics.CustomEvent("ShareScreen:{0}", null);
        if (Authentication.GetInstance().IsFacebookLoggedIn())
        {
            UIController.GetInstance().CaptureSnapshot(invisibleObjects, this, transform);
        }
        else
        {
            UIController.GetInstance().ShowModal("CONNECT_PROFILE",new int[] { });
        }
    }

    private void OnCloseShareDialogue() {
        canShare = ReplayController.IsRecordingAvailable;
        mc.Activate();
    }

    public void OnToggleShare()
    {
        if (!isInitialTrigger)
        {
            // Turning the box on without a Facebook login reverts it and opens the connect-profile
            // window.
            if(cbShare.value && !Authentication.GetInstance().IsFacebookLoggedIn())
            {
                cbShare.value = false;
                UIController.GetInstance().ShowModal("CONNECT_PROFILE", new int[] { });
            }
        }else
        {
            isInitialTrigger = false;
        }
    }

    public void OnClickAd()
    {
        AdController adController = AdController.GetInstance();
        if (adController.IsAdReady())
        {
            // Recording is stopped and the modal deactivated before the ad plays;
            // HandleVideoResult reactivates it. When no ad is ready, the button is just disabled.
            ReplayController.StopRecording();
            btnPlayAd.isEnabled = false;
            mc.Deactivate();
            adController.ShowIncentivized(OnWatchedVideo);
        }
        else
        {
            btnPlayAd.isEnabled = false;
        }
    }

    void OnWatchedVideo(AdController.Result res)
    {
        // Only stores the result; Update handles it on its next frame.
        lastVidResult = res;
    }

    void HandleVideoResult(AdController.Result res)
    {
        // Every result reactivates the modal. Only FINISHED redeems the reward, and the panel
        // switches to the got-it view in the redeem callback.
        mc.Activate();
        if (res == AdController.Result.FINISHED)
        {
            TheFishingClub.Analytics.Analytics.CustomEvent("VideAdWatched", null);
            if (_interface.video_ad_reward.rewards[0].type == Amount.Type.HARDCURRENCY || _interface.video_ad_reward.rewards[0].type == Amount.Type.SOFTCURRENCY)
            {
                TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, _interface.video_ad_reward.rewards[0].type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", _interface.video_ad_reward.rewards[0].quantity, "videoad_reward", "");
            }
            _interface.RedeemVideoAd(() =>
            {
                panelPlayAd.SetActive(false);
                panelGotIt.SetActive(true);
            });
        }
        else
        {
            string s = string.Empty;
            // SKIPPED gets its own message; every other non-finished result gets the failure text.
            if (res == AdController.Result.SKIPPED)
            {                
                s = Localization.Get("videoErrorMessage_skip");
            }
            else
            {
                s = Localization.Get("videoErrorMessage_fail");
            }
            UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, s, new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Left);
        }
    }
}
