/*
 * Loads an offer's picture from a URL into a texture behind a spinner. While the object is
 * inactive in the hierarchy, the request is deferred to Update. hasImage is set true for each
 * request and becomes false when the returned texture is null. Retry queues a URL unless a load
 * started from Update is still running.
 */
using UnityEngine;

public class OfferImage : MonoBehaviour
{
	public Spinner spinner;

	public UITexture serverImage;

	private string urlToLoad;

	private bool needsLoading;

	private bool isLoading;

	public bool hasImage
	{
		get;
		set;
	}

	public OfferImage()
	{
	}

	private void Update()
	{
		if (needsLoading && urlToLoad != null)
		{
			// isLoading is set only on this path. A load started directly by SetImageFromURL does
			// not block Retry.
			isLoading = true;
			needsLoading = false;
			SetImageFromURL(urlToLoad);
		}
	}

	public void SetData(Offer o)
	{
		if (!string.IsNullOrEmpty(o.image_url))
		{
			serverImage.cachedGameObject.SetActive(false);
			SetImageFromURL(o.image_url);
		}
	}

	public void Retry(string url)
	{
		if (isLoading)
		{
			return;
		}
		urlToLoad = url;
		needsLoading = true;
	}

	public void SetImageFromURL(string url)
	{
		hasImage = true;
		// When inactive, the URL is queued. Update runs only while the object is active, so the
		// request starts once it becomes active.
		if (base.gameObject.activeInHierarchy)
		{
			spinner.Show();
			serverImage.mainTexture = null;
			ImageProxy.GetImage(url, new delOnImageLoaded(OnImageLoaded));
		}
		else
		{
			urlToLoad = url;
			needsLoading = true;
		}
	}

	private void OnImageLoaded(Texture tex, string url)
	{
		isLoading = false;
		spinner.Hide();
		if (tex != null)
		{
			// Trilinear filtering is applied to each texture that arrives; a null texture only
			// clears hasImage.
			tex.filterMode = FilterMode.Trilinear;
			serverImage.mainTexture = tex;
			serverImage.cachedGameObject.SetActive(true);
		}
		else
		{
			hasImage = false;
		}
	}

	private void Start()
	{
	}
}
