/*
 * Shows a modal pager of news images and marks each page as seen once its image is on screen.
 * OnShow keeps only the pages of FishingClubInterface.newsPages that have no "NEWS_<id>" flag in
 * ConfigController, or every page when param[0] is 1. If none are left, it closes at once. The
 * arrow handlers move index and set refresh, and Update then requests the current page's image.
 * OnImageLoaded drops replies meant for another page, shows the texture and saves the flag.
 * CheckVisibility uses the same unseen test to report whether any page is still new.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class NewsController : MonoBehaviour, IModalWindow
{
	public GameObject btnLeft;

	public GameObject btnRight;

	public UILabel newsIndex;

	public UITexture image;

	public Spinner spinner;

	public ColorButton btnClose;

	private int pageCount;

	private FishingClubInterface _interface;

	private int index;

	private bool refresh;

	private ArrayList actualNews;

	private bool doClose;

	protected static NewsController _instance;

	public NewsController()
	{
	}

	private void Awake()
	{
		_interface = FishingClubInterface.GetInstance();
		UIEventListener.Get(btnLeft).onClick += ClickLeft;
		UIEventListener.Get(btnRight).onClick += ClickRight;
	}

	/// <summary>
	/// Closing is deferred to the next Update rather than done inside OnShow. On the frame that
	/// closes, nothing else here runs.
	/// </summary>
	private void Update()
	{
		if (doClose)
		{
			doClose = false;
			UIController.GetInstance().HideModal();
		}
		else
		{
			if (refresh)
			{
				// Hides the previous page's texture while the next one loads; OnImageLoaded turns
				// it back on.
				image.cachedGameObject.SetActive(false);
				refresh = false;
				spinner.Show();
				// index stays within 0..pageCount-1 because SetButtonStates disables the arrow at each
				// end.
				NewsPage newsPage = (NewsPage)actualNews[index];
				ImageProxy.GetImage(newsPage.image_url, new delOnImageLoaded(OnImageLoaded));
			}
			if (btnClose != null)
			{
				btnClose.SetEnabled(true);
			}
		}
	}

	private void OnImageLoaded(Texture tex, string url)
	{
		// An image that arrives after the page was turned belongs to an earlier page.
		if (url != ((NewsPage)actualNews[index]).image_url)
		{
			return;
		}
		spinner.Hide();
		image.mainTexture = tex;
		image.mainTexture.filterMode = FilterMode.Point;
		image.cachedGameObject.SetActive(true);
		// Saving 1 marks the page as seen. Unseen pages are those for which LoadInt returns its
		// default of -1.
		MonoSingleton<ConfigController>.GetInstance().SaveInt(new StringBuilder().Append("NEWS_").Append(((NewsPage)actualNews[index]).id).ToString(), 1);
	}

	/// <summary>
	/// Returns true at the first page with no stored flag. With zero pages it returns false.
	/// </summary>
	public bool CheckVisibility()
	{
		if (_interface == null)
		{
			_interface = FishingClubInterface.GetInstance();
		}
		bool result = false;
		for (int i = 0; i < _interface.newsPages.Length; i++)
		{
			if (MonoSingleton<ConfigController>.GetInstance().LoadInt(new StringBuilder().Append("NEWS_").Append(_interface.newsPages[i].id).ToString(), -1) == -1)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	public void SetData(TFCGameObject data)
	{
	}

	public void OnShow(int[] param)
	{
		actualNews = new ArrayList();
		if (_interface != null && _interface.newsPages != null)
		{
			for (int i = 0; i < _interface.newsPages.Length; i++)
			{
				// An empty param falls back to the unseen test alone. param[0] == 1 lists every
				// page, seen or not.
				if (MonoSingleton<ConfigController>.GetInstance().LoadInt(new StringBuilder().Append("NEWS_").Append(_interface.newsPages[i].id).ToString(), -1) == -1 || (param.Length > 0 && param[0] == 1))
				{
					actualNews.Add(_interface.newsPages[i]);
				}
			}
		}
		if (actualNews.Count == 0)
		{
			// Shrinks the window to almost nothing so it does not show during the frame before
			// Update hides it.
			base.transform.localScale = Vector3.one * 0.0001f;
			doClose = true;
			return;
		}
		StartCoroutine(PlaySound());
		base.transform.localScale = Vector3.one;
		// pageCount must be set before SetButtonStates, because the right-arrow test and the label
		// both read it. With 3 pages and index 0, left is off, right is on and the label reads
		// "1/3".
		pageCount = actualNews.Count;
		index = 0;
		SetButtonStates();
		refresh = true;
		if (btnClose != null)
		{
			btnClose.SetEnabled(true);
		}
	}

	public void OnHide()
	{
	}

	public bool HasSign()
	{
		return false;
	}

	private void ClickLeft(GameObject go)
	{
		index--;
		SetButtonStates();
		refresh = true;
	}

	private void ClickRight(GameObject go)
	{
		index++;
		SetButtonStates();
		refresh = true;
	}

	private void SetButtonStates()
	{
		btnLeft.GetComponent<UIButton>().isEnabled = index > 0;
		btnRight.GetComponent<UIButton>().isEnabled = index < pageCount - 1;
		newsIndex.text = new StringBuilder().Append(index + 1).Append("/").Append(pageCount).ToString();
	}

	private IEnumerator PlaySound()
	{
		yield return StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset("CommonSoundBundle/newspaper.wav", delegate(UnityEngine.Object obj)
		{
			AudioController.GetInstance().PlaySound((AudioClip)obj);
		}));
	}

	private void Start()
	{
	}

	static NewsController()
	{
	}

	public static NewsController GetInstance()
	{
		if (_instance == null)
		{
			// FindObjectsOfTypeAll also returns inactive objects; the first one found is cached.
			_instance = (NewsController)Resources.FindObjectsOfTypeAll(typeof(NewsController))[0];
		}
		return _instance;
	}
}
