/*
 * Runs the loading screen. Start sets the locale, checks Android expansion files and initialises
 * the API with an error listener, and that leads into loading the last-played location's bundles.
 * Update maps bundle progress onto the progress bar in two halves. Error message boxes send their
 * OK click, id 300, to OnMessageBoxClick, which re-runs Start.
 */
using UnityEngine;

public class Loader : MonoBehaviour 
{
	public ProgressBar loadProgress;
	public UILabel errorMessage;
	public MessageBoxController msgBox;
	
	int loadStep = 0;
	bool isError = false;
	
	// Use this for initialization
	void Start () 
	{
		isError = false;
		Application.targetFrameRate = -1;
		// -1 matches no case in Update, so the bar shows 0 until LoadLocation starts step 0.
		loadStep = -1;

        string locale = Authentication.GetLocale();

        ConfigController cc = ConfigController.GetInstance();

        cc.SetPlayerLocale(locale);
        cc.SetLocale(locale);

        // Off Android this returns at once. On Android a missing storage path shows an error box
        // and does not start a fetch.
        DownloadOBB();
        InitAPI();
	}

    void DownloadOBB()
    {
        if (!GooglePlayDownloader.RunningOnAndroid())
            return;

        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        Debug.LogWarning(expPath);
        if (expPath == null)
        {
            Debug.LogWarning("External Storage not available");
            msgBox.Init();
            msgBox.Show(MessageBoxController.Type.ERROR, "External Storage not available.\nThe Fishing Club requires an additional download to run.", 
			new int[]{ 300 }, 
			new MessageBoxController.ButtonType[]{ MessageBoxController.ButtonType.GREEN }, 
            new string[]{ "OK" },
            gameObject,
			NGUIText.Alignment.Center);
			msgBox.gameObject.SetActive(true);
            return;
        }
        else
        {
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
            // Logs each expansion file path relative to the expansion folder, or a not-available
            // marker.
            Debug.LogWarning("Main = " + (mainPath != null ? mainPath.Substring(expPath.Length) : " NOT AVAILABLE"));
            Debug.LogWarning("Patch = " + (patchPath != null ? patchPath.Substring(expPath.Length) : " NOT AVAILABLE"));
            // Starts a download if either the main or the patch file is absent.
            if (mainPath == null || patchPath == null)
            {
                GooglePlayDownloader.FetchOBB();
            }
        }
    }

    public void SetPlayerLocaleFromBrowser(string locale)
    {
        ConfigController cc = ConfigController.GetInstance();
        // Sets only the player locale, not the interface locale that Start also sets.
        cc.SetPlayerLocale(locale);
    }

	
	/// <summary>
	/// Shows the error in both the label and a message box. Its OK button uses id 300, so the whole
	/// start-up sequence runs again.
	/// </summary>
	void OnError(GameError ge)
	{
		isError = true;
        errorMessage.text = "ERROR: " + ge.message;
		msgBox.Init();
		msgBox.Show(MessageBoxController.Type.ERROR, "An error occured: \n\n" + ge.message + "\n\nTap OK to try again!", 
		 new int[]{ 300 }, 
		new MessageBoxController.ButtonType[]{ 
		 MessageBoxController.ButtonType.GREEN 
		}, 
		new string[]{ 
		 "OK"
		},
		gameObject,
		NGUIText.Alignment.Center);
		msgBox.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () 
	{
		AssetBundleController abc = AssetBundleController.GetInstance();
		
		float p = 0;
		
		switch(loadStep)
		{
	    case 0:
			// Step 0 fills the first half and step 1 the second. At step 1, a bundle progress of
			// 0.4 shows 0.7.
			p = abc.BundleLoadProgress * 0.5f;
			break;
		case 1:
			p = 0.5f + abc.BundleLoadProgress * 0.5f;
			break;
		}
		
		loadProgress.SetProgress(p);
				
	}
	
	void InitAPI()
	{

		FishingClubInterface fc = FishingClubInterface.GetInstance();
		// The listener is set before Initialize so that failures during set-up also reach OnError.
		fc.errorListener = OnError;
		fc.Initialize();
		
		LoadLocation();
		
	}
	
	void LoadLocation()
	{
        AssetBundleController abc = AssetBundleController.GetInstance();

        AudioController.GetInstance().CacheSound("CommonSoundBundle/" + "button.wav");
        AudioController.GetInstance().CacheSound("CommonSoundBundle/" + "button_hover.wav");

		loadStep = 0;
		// Loads the last saved location, or location 1 when none is stored.
		AssetBundleController.GetInstance().LoadLocation( PlayerPrefs.GetInt("LASTLOCATION", 1) );
	}
	
	void OnMessageBoxClick(int id)
	{
		if(id==200)
		{
			InitAPI();
		}
		else
		if(id==300)
		{
			Start();
		}
	}
}
