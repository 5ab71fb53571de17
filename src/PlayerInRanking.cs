/*
 * Holds one player's ranking entry (name, level, avatar, club status) from FromJson. GetImage
 * chooses between the social image and avatar_url by the same rule as Player.
 */
using System.Collections;
using UnityEngine;

public class PlayerInRanking : TFCGameObjectWithId
{
    public string       name {get; private set;}
    public int          level {get; private set;}
    public string       avatar_url {get; private set;}
    public string       social_id {get; private set;} 
	private bool		default_avatar;
	public bool         club_member { get; private set; }
	public bool         club_president { get; private set; }
	public int          club_member_count { get; private set; }

	public override void FromJson (Hashtable data)
	{
		name = (string)data["name"];
		level = (int)data["level"];
		avatar_url = (string)data["avatar_url"];
		default_avatar = JsonHelper.SafeBool(data, "default_avatar");
        // social_id is set only when google_play_id is present; an empty or missing one makes
        // GetImage fall back to avatar_url.
        if (data.ContainsKey("google_play_id"))
        {
            social_id = (string) data["google_play_id"];
        }		
		club_member = (bool)data["club_member"];
		// club_president and club_member_count are read only for club members; for others they
		// stay false and 0 on a fresh instance.
		if (club_member)
		{
			club_president = (bool)data["club_president"];
			club_member_count = (int)data["club_member_count"];
		}
		id = (int)data["id"];
	}

	public void GetImage(delOnImageLoaded callback)
	{
        // Load the social image if no avatar_url or it's the default one
        if (!string.IsNullOrEmpty(this.social_id) && (string.IsNullOrEmpty(avatar_url) || this.default_avatar))
        {
            ImageProxy.GetSocialImage(this.social_id, callback);
        }
        else
        {
            ImageProxy.GetImage(this.avatar_url, callback);
        }
	}

}
