/*
 * Loads a player avatar from a chat message, a player, a ranking entry or a URL. It shows a
 * spinner and stays disabled until OnImageLoaded applies the texture, or the fallback image when
 * the texture is null.
 */
using UnityEngine;

public class PlayerPhoto : UIComponent
{
	public Spinner spinner;

	public Texture fallbackImage;

	private UITexture tex;

	private ChatMessage chatMessage;

	public PlayerPhoto()
	{
	}

	private void Awake()
	{
		tex = GetComponent<UITexture>();
	}

	public void Load(ChatMessage msg)
	{
		ShowBusy();
		// Set after ShowBusy, which clears it.
		chatMessage = msg;
		msg.GetAvatarImage(OnImageLoaded, true);
	}

	public void Load(Player player)
	{
		ShowBusy();
		player.GetImage(OnImageLoaded);
	}

	public void Load(PlayerInRanking player)
	{
		ShowBusy();
		player.GetImage(OnImageLoaded);
	}

	public void Load(string url)
	{
		ShowBusy();
		ImageProxy.GetImage(url, OnImageLoaded);
	}

	private void ShowBusy()
	{
		// A load other than a chat message's keeps no earlier message filter.
		chatMessage = null;
		tex.alpha = 0f;
		spinner.Show();
		SetEnabled(false);
	}

	private void OnImageLoaded(Texture t, string url)
	{
		// For a chat message, only replies whose url equals the message's playerAvatarUrl or
		// playerSocialId are applied, so a reply for an earlier message is dropped. Other loads
		// accept any reply.
		if (chatMessage == null || !(url != chatMessage.playerAvatarUrl) || !(url != chatMessage.playerSocialId))
		{
			if (t != null)
			{
				tex.mainTexture = t;
			}
			else
			{
				tex.mainTexture = fallbackImage;
			}
			tex.alpha = 1f;
			SetEnabled(true);
			spinner.Hide();
		}
	}
}
