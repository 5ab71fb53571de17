/*
 * Holds the game's client settings and locale and turns raw metric values into localized display
 * text. LoadConfig decodes a JSON object into a Hashtable and copies stored choices into fields.
 * The typed Load/Save helpers read and write that table only after it has loaded; each write marks
 * it dirty, and Update sends it through FishingClubInterface.SaveClientSettings at most once every
 * SAVE_INTERVAL seconds. SetLocale chooses the text language and the CultureInfo that the
 * GetLocal* formatters and FormatDescription use, and the metric flag picks metric or imperial
 * units. The last location and spot go to PlayerPrefs rather than the config table.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public class ConfigController : MonoSingleton<ConfigController> 
{
	public static readonly string SETTING_CHAT_GLOBAL_ROOM = "global_chat_room";
	public static readonly string SETTING_CHAT_RARITY_THRESHOLD_GLOBAL = "chat_rarity_threshold_global";
	public static readonly string SETTING_CHAT_RARITY_THRESHOLD_CLUB = "chat_rarity_threshold_club";
	
    public TextAsset[] availableLanguages;
    public const int REF_WIDTH_MIN = 800;
    public const int REF_HEIGHT_MIN = 644;
    const float SAVE_INTERVAL = 5f;

    Hashtable configData;

    protected string _locale;
    protected string _playerLocale;
    protected CultureInfo _cultureInfo = new CultureInfo("en-US");

    Location _currentLocation;

    public Location CurrentLocation
    {
        get { return _currentLocation; }
        set
        {
            // Only a non-null value writes the id to PlayerPrefs, so assigning null leaves the old
            // LASTLOCATION in place.
            _currentLocation = value;
            if (_currentLocation != null)
                PlayerPrefs.SetInt("LASTLOCATION", _currentLocation.id);
        }
    }

    Spot _currentSpot;

    public Spot CurrentSpot
    {
        get { return _currentSpot; }
        set
        {
            _currentSpot = value;
            if (_currentSpot != null)
                PlayerPrefs.SetInt("LASTSPOT", _currentSpot.id);
        }
    }
    
    System.Collections.ArrayList functionListener;

    FishingClubInterface _interface;

    public string locale
    {
        get { return _locale; }
    }
    
    public string playerLocale
    {
        // Falls back to the game locale until SetPlayerLocale has been called.
        get { return _playerLocale == null ? _locale : _playerLocale; }
    }

    public string language
    {
        // Takes the part before the first hyphen, so "en-US" gives "en".
        get { return _locale.Split('-')[0]; }
    }
    
    public string country
    {
        // Expects a hyphen in the locale; "en-US" gives "US".
        get { return _locale.Split('-')[1]; }
    }

    public CultureInfo cultureInfo
    {
        get { return _cultureInfo; }
    }

    #region Config Loading

    public bool isConfigLoaded
    {
        get;
        set;
    }

    #endregion

    #region Config Saving

    /// <summary>
    /// Set by every Save* call and by Load* calls that insert a default; cleared only by LoadConfig
    /// and a successful SaveConfig.
    /// </summary>
    bool isConfigDirty;
    /// <summary>
    /// Countdown in seconds until another save may run; at zero the next dirty frame saves right
    /// away.
    /// </summary>
    float tSave;

    #endregion

    /// <summary>
    /// Makes Update assign the locale to Localization again once a GameController exists.
    /// </summary>
    bool renewLanguageSetting = false;

    public bool isLevelUp
    {
        get;
        set;
    }

    public bool isEditor
    {
        get
        {
            return Application.isEditor;
        }
    }

    public bool waterBugShown
    {
        get;
        set;
    }

    bool _isPayer;
    bool _isMetricSystem;

    bool _isFreeAttractCam;
    bool _showKOTSFlag;
    bool _canVibrate;
    bool _graphicsAuto;
    bool _shareCatches;
    bool _shareQuests;
    bool _showTutorial;
    bool _recordCatchVideo;
    
    public bool isMetricSystem
    {
        get { return _isMetricSystem; }
        set { _isMetricSystem = value; }
    }
    
    public bool isFreeAttractCam
    {
        get { return _isFreeAttractCam; }
        set { _isFreeAttractCam = value; }
    }
    
    public bool showKOTSFlag
    {
        get { return _showKOTSFlag; }
        set { _showKOTSFlag = value; }
    }
    
    public bool canVibrate
    {
        get { return _canVibrate; }
        set { _canVibrate = value; }
    }

    public bool graphicsAuto
    {
        get { return _graphicsAuto; }
        set { _graphicsAuto = value; }
    }
    
    public bool shareCatches
    {
        get { return _shareCatches; }
        set { SetShareCatches(value); }
    }
    
    public bool shareQuests
    {
        get { return _shareQuests; }
        set { SetShareQuests(value); }
    }
    
    public bool showTutorial
    {
        get { return _showTutorial; }
        set { _showTutorial = value; }
    }

    public bool RecordCatchVideo
    {
        get { return _recordCatchVideo; }
        set { _recordCatchVideo = value; }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public bool isFirstLogin;

    /// <summary>
    /// Invalid culture names fall back to en-US formatting, but _locale keeps the requested name
    /// unless the text check below replaces it.
    /// </summary>
    public void SetLocale(string l)
    {
        _locale = l;

        try
        {
            _cultureInfo = new CultureInfo(_locale);
        }
        catch
        {
            _cultureInfo = new CultureInfo("en-US");
        }
        
        Localization.language = "English";
        Localization.language = _locale;
        
        string testKey = "gearBox_UC"; // if this key doesn't load text

        string str = Localization.Get(testKey);

        // Localization.Get returning the key itself means the locale has no text. The two-letter
        // prefix then picks a supported locale: "de-AT" becomes "de-DE", while "pt-BR" becomes
        // "en-US".
        if (str == testKey)
        {
            // try finding in similar language
            string lang = _locale.Substring(0, 2);

            switch (lang)
            {
            case "de": _locale = "de-DE"; break;
            case "fr": _locale = "fr-FR"; break;
            case "es": _locale = "es-ES"; break;
            case "it": _locale = "it-IT"; break;
            default: _locale = "en-US"; break;
            }
            
            Localization.language = _locale;
        }
        
        renewLanguageSetting = true;
    }
    
    public void SetPlayerLocale(string l)
    {
        _playerLocale = l;
    }

    public bool isError
    {
        get;
        set;
    }

    #region Loading and Saving
    
    void Start()
    {
        isConfigLoaded = false;
        _showTutorial = false;
        
        _interface = FishingClubInterface.GetInstance();
        
        isFirstLogin = true;

        isLevelUp = false;

        waterBugShown = false;
    }
    
    /// <summary>
    /// When no player object exists yet this returns true; otherwise either the local flag or the
    /// server's is_payer makes the player a payer.
    /// </summary>
    public bool IsPayer()
    {
        if (_interface.player != null)
        {
            return _isPayer || _interface.player.is_payer;
        }
        else
        {
            return true;
        }
    }

    public void SetPayer()
    {
        _isPayer = true;
    }
    
    /// <summary>
    /// The stored VQ_DETAIL value is read, but the quality level is always set to MEDIUM.
    /// </summary>
    public void LoadSettings()
    {
        int vqDetail = LoadInt("VQ_DETAIL", 0);
        VisualQuality.level = VisualQuality.QualityLevel.MEDIUM;
        
        AudioController.GetInstance().LoadSettings();
    }

    /// <summary>
    /// Each setting goes through SaveInt, so nothing is written unless LoadConfig has run, and the
    /// actual upload waits for Update.
    /// </summary>
    public void SaveSettings()
    {
        Util.Log("SAVE SETTINGS");
        AudioController.GetInstance().SaveSettings();

        SaveInt("VQ_DETAIL", (int)VisualQuality.level);
        SaveInt("CC_METRIC", _isMetricSystem ? 1 : 0);
        SaveInt("CC_ATTRACTCAM", _isFreeAttractCam ? 1 : 0);
        SaveInt("CC_SHOWKOTSFLAG", _showKOTSFlag ? 1 : 0);
        SaveInt("CC_GRAPHICSAUTO", _graphicsAuto ? 1 : 0);

        // Share options are saved with three states: 0 off, 1 on, 2 never chosen by the player.
        int shareChoice = isShareCatchSet ? (_shareCatches ? 1 : 0) : 2;
        SaveInt("CC_SHARECATCHES", shareChoice);

        shareChoice = isShareQuestSet ? (_shareQuests ? 1 : 0) : 2;
        SaveInt("CC_SHAREQUESTS", shareChoice);

        SaveInt("CC_CANVIBRATE", _canVibrate ? 1 : 0);
        SaveInt("CC_RECORDCATCHVIDEO", _recordCatchVideo ? 1 : 0);
    }

    /// <summary>
    /// Empty or undecodable input gives an empty table, so every LoadInt below falls back to its
    /// default and stores it, which marks the config dirty.
    /// </summary>
    public void LoadConfig(string init)
    {
        if (string.IsNullOrEmpty(init))
            init = "{}";
        
        try
        {
            configData = (Hashtable)JSON.JsonDecode(init);
        }
        catch (Exception)
        {
            configData = new Hashtable();
        }

        isConfigDirty = false;
        // Must be set before the LoadInt calls, since LoadInt returns only the default until the
        // config counts as loaded.
        isConfigLoaded = true;
        
        // Needs SetPlayerLocale to have been called first. Player locales starting with "en-"
        // default to imperial units and all others to metric.
        _isMetricSystem = LoadInt("CC_METRIC", _playerLocale.StartsWith("en-") ? 0 : 1) == 1;
        _isFreeAttractCam = LoadInt("CC_ATTRACTCAM", 1) == 1;
        _showKOTSFlag = LoadInt("CC_SHOWKOTSFLAG", 1) == 1;
        _graphicsAuto = LoadInt("CC_GRAPHICSAUTO", 1) == 1;
        
        int shareChoice = LoadInt("CC_SHARECATCHES", 2);
        isShareCatchSet = (shareChoice!=2);
        // Set on the field, not the property, so a never-chosen option (2) stays unchosen.
        _shareCatches = (shareChoice == 1);
        
        shareChoice = LoadInt("CC_SHAREQUESTS", 2);
        isShareQuestSet = (shareChoice!=2);
        _shareQuests = (shareChoice == 1);
        
        _canVibrate = LoadInt("CC_CANVIBRATE", 1) == 1;
        _recordCatchVideo = LoadInt("CC_RECORDCATCHVIDEO", 1) == 1;
    }

    public void ReloadConfig()
    {
        Start();
    }

    public void DebugMsg(string s)
    {
    }
    
    void Update()
    {
        // Throttles uploads: the first change saves on the next frame, and later changes wait
        // until SAVE_INTERVAL (5 s) has passed since the last save.
        if (isConfigDirty && tSave <= 0f)
        {
            SaveConfig();
            tSave = SAVE_INTERVAL;
        }

        tSave = Mathf.Max(tSave - Time.deltaTime, 0f);
        
        //try try to set the spritetext to the correct language
        if (renewLanguageSetting || Localization.language == "English")
        {
            GameController gameController = GameController.GetInstance();
            if (gameController != null)
            {
                renewLanguageSetting = false;
                Localization.language = _locale;
            }
        }
    }

    /// <summary>
    /// Imperial output divides by 0.45359236 kg per pound: 3 kg with 0 digits gives "7 lbs", and
    /// metric gives "3kg".
    /// </summary>
    public string GetLocalWeightKg(float kg, int digits, bool withUnit = true)
    {
        if (_isMetricSystem)
            return string.Format(cultureInfo, "{0:N" + digits + "}" + (withUnit?"kg":"") , kg);
        else
            return string.Format(cultureInfo, "{0:N" + digits + "}" + (withUnit?" lbs":""), kg / 0.45359236f);
    }

    /// <summary>
    /// Imperial output uses 3.2808 feet per metre. With 0 digits the value is rounded to a whole
    /// number first, so 10.4 m gives "34 ft".
    /// </summary>
    public string GetLocalHeight(float m, int digits, bool withUnit = true)
    {
        if (_isMetricSystem)
        {
            if (digits > 0)
                return string.Format(cultureInfo, "{0:N" + digits + "}" + (withUnit?"m":""), m);
            else
            {
                int v = Mathf.RoundToInt(m);
                return v.ToString("N0", cultureInfo) + (withUnit?"m":"");
            }
        }
        else
        {
            if (digits > 0)
                return string.Format(cultureInfo, "{0:N" + digits + "}" + (withUnit?" ft":""), m * 3.2808f);
            else
                return Mathf.RoundToInt(m * 3.2808f).ToString("N0", cultureInfo) + (withUnit?" ft":"");
        }
    }

    /// <summary>
    /// Metric shows whole grams below 1000 and switches to kilograms above. Imperial uses 28.35 g
    /// per ounce and switches to pounds through GetLocalWeightKg at 16 oz, so 500 g gives "17.6 oz"
    /// and 800 g gives "1.8 lbs".
    /// </summary>
    public string GetLocalWeightG(float g, bool withDecimal = true)
    {
        if (_isMetricSystem)
        {
            if (g >= 1000)
                return GetLocalWeightKg(g * 0.001f, withDecimal ? 1 : 0);
            else
                return g.ToString("N0", cultureInfo) + "g";
        }
        else
        {
            float oz = g / 28.35f;
            if (oz >= 16)    // convert to pounds
                return GetLocalWeightKg(g * 0.001f, withDecimal ? 1 : 0);
            else
                return oz.ToString("N1", cultureInfo) + " oz";
        }
    }

    /// <summary>
    /// Imperial divides by 0.9144 metres per yard.
    /// </summary>
    public string GetLocalDistance(float m, int digits = 1)
    {
        if (_isMetricSystem)
            return m.ToString("N" + digits, cultureInfo) + "m";
        else
            return (m / 0.9144f).ToString("N" + digits, cultureInfo) + " yds";
    }

    /// <summary>
    /// Replaces every tag of the form #XX|value# with a localized value and turns escaped "\n" into
    /// newlines. "Caught #WE|3# bass" becomes "Caught 3kg bass" or "Caught 7 lbs bass"; an unknown
    /// code replaces the whole tag with an empty string.
    /// </summary>
    public string FormatDescription(string s)
    {
        // find util tag
        if (s.IndexOf("#") != -1)
        {
            string format;
            while (s.IndexOf("#") != -1)
            {
                // Reads the code between the first '#' and the next '|'.
                format = s.Substring(s.IndexOf("#")+1, s.IndexOf("|", s.IndexOf("#")) - s.IndexOf("#")-1); // between # and |

                string resultStr = string.Empty;
                if (format == "WE")
                {
                    string weightStr = s.Substring(s.IndexOf("|", s.IndexOf("#"))+1, s.IndexOf("#",  s.IndexOf("|", s.IndexOf("#"))) - s.IndexOf("|", s.IndexOf("#"))-1);
                    float val = float.Parse(weightStr);

                    resultStr = GetLocalWeightKg(val, 0);
                }
                else if (format == "HE")
                {
                    string heightStr = s.Substring(s.IndexOf("|", s.IndexOf("#"))+1, s.IndexOf("#",  s.IndexOf("|", s.IndexOf("#"))) - s.IndexOf("|", s.IndexOf("#"))-1);
                    float val = float.Parse(heightStr);

                    resultStr = GetLocalHeight(val, 0);
                }
                else if (format == "DI")
                {
                    string distStr = s.Substring(s.IndexOf("|", s.IndexOf("#"))+1, s.IndexOf("#", s.IndexOf("|", s.IndexOf("#"))) - s.IndexOf("|", s.IndexOf("#"))-1);;
                    resultStr = GetLocalDistance(Int32.Parse(distStr), 0);
                }

                // Removes everything from the opening '#' through the closing '#' and inserts the
                // result, so the loop ends once no '#' is left.
                s = s.Substring(0, s.IndexOf("#")) +
                    resultStr +
                    s.Substring(s.IndexOf("#", s.IndexOf("#")+1)+1);                   
            }
        }

        return s.Replace("\\n", "\n");
    }

    /// <summary>
    /// Sends the whole table at once; the dirty flag is cleared only after the call, and nothing is
    /// sent before LoadConfig.
    /// </summary>
    void SaveConfig()
    {
        if (isConfigLoaded)
        {
            FishingClubInterface.GetInstance().SaveClientSettings(JSON.JsonEncode(configData));

            isConfigDirty = false;
        }
        else
            Debug.LogError("CONFIG HAS NOT BEEN LOADED YET!");
    }
    
    public void SaveInt(string key, int val)
    {
        if (isConfigLoaded)
        {
            configData[key] = val;
            isConfigDirty = true;
        }
        else
            Debug.LogError("SAVE INT - CONFIG HAS NOT BEEN LOADED YET!");
    }

    public void SaveString(string key, string val)
    {
        if (isConfigLoaded)
        {
            configData[key] = val;
            isConfigDirty = true;
        }
        else
            Debug.LogWarning("SAVE STRING - CONFIG HAS NOT BEEN LOADED YET!");
    }
    
    public void SaveBool(string key, bool val)
    {
        if (isConfigLoaded)
        {
            configData[key] = val;
            isConfigDirty = true;
        }
        else
            Debug.LogError("SAVE BOOL - CONFIG HAS NOT BEEN LOADED YET!");
    }

    public void SaveFloat(string key, float val)
    {
        if (isConfigLoaded)
        {
            configData[key] = val;
            isConfigDirty = true;
        }
        else
            Debug.LogError("SAVE FLOAT - CONFIG HAS NOT BEEN LOADED YET!");
    }
    
    /// <summary>
    /// A missing key is written back with its default and the table is marked dirty, so defaults
    /// get stored on the next save.
    /// </summary>
    public int LoadInt(string key, int _default)
    {
        if (isConfigLoaded)
        {
            if (configData.ContainsKey(key))
            {
                return (int)configData[key];
            }
            else
            {
                configData[key] = _default;
                isConfigDirty = true;
            }
            return _default;
        }
        else
            Debug.LogWarning("LoadInt - CONFIG HAS NOT BEEN LOADED YET!");
        // Before loading, the default comes back, which differs from LoadFloat (-1), LoadString
        // (null) and LoadBool (false).
        return _default;
    }

    public float LoadFloat(string key, float _default)
    {
        if (isConfigLoaded)
        {
            if (configData.ContainsKey(key))
            {
                return JsonHelper.SafeFloat(configData, key);
            }
            else
            {
                configData[key] = _default;
                isConfigDirty = true;
            }
            return _default;
        }
        else
        {
            Debug.LogError("LoadFloat - CONFIG HAS NOT BEEN LOADED YET!");
            return -1f;
        }
    }
    
    public string LoadString(string key, string _default)
    {
        if (isConfigLoaded)
        {
            if (configData.ContainsKey(key))
            {
                return (string)configData[key];
            }
            else
            {
                configData[key] = _default;
                isConfigDirty = true;
            }
            return _default;
        }
        else
            Debug.LogError("LOAD STRING - CONFIG HAS NOT BEEN LOADED YET!");
        return null;
    }

    public bool LoadBool(string key, bool _default)
    {
        if (isConfigLoaded)
        {
            if (configData.ContainsKey(key))
            {
                return (bool)configData[key];
            }
            else
            {
                configData[key] = _default;
                isConfigDirty = true;
            }
            return _default;
        }
        else
            Debug.LogError("LOAD BOOL - CONFIG HAS NOT BEEN LOADED YET!");
        return false;
    }

    public void SaveIntPrefs(string key, int val)
    {
        PlayerPrefs.SetInt(key, val);
    }

    /// <summary>
    /// Reads local PlayerPrefs, separate from the server-saved config table.
    /// </summary>
    public int LoadIntPrefs(string key, int _default)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetInt(key);
        }
        else
        {
            return _default;
        }
    }
    #endregion

    /// <summary>
    /// Keeps the current screen resolution and only switches full-screen mode on or off.
    /// </summary>
    public void SetFullScreen(bool b)
    {
        Resolution[] reso = Screen.resolutions;
        Resolution current = Screen.currentResolution;
        Screen.SetResolution(current.width, Screen.currentResolution.height, b);
        
    }

    public string GetPossessiveName(string n)
    {
        return n;
    }
	
    /// <summary>
    /// True once the player has made a choice, either through the setters below or through a stored
    /// value other than 2.
    /// </summary>
    bool isShareCatchSet = false;
    bool isShareQuestSet = false;
    /// <summary>
    /// Turning catch sharing on also turns quest sharing on if that was never chosen, and
    /// SetShareQuests does the same in reverse. With both unset, shareCatches = true sets both
    /// flags and both values to true; the recursion stops because each flag is set before the other
    /// property is called.
    /// </summary>
    void SetShareCatches(bool b){
        isShareCatchSet = true;
        _shareCatches = b;
        if(b && !isShareQuestSet) {
            shareQuests = true;
        }
    }

    void SetShareQuests(bool b){
        isShareQuestSet = true;
        _shareQuests = b;
        if(b && !isShareCatchSet){
            shareCatches = true;
        }
    }
}
