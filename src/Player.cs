/*
 * Holds a player's profile, club, experience, wallet and catch statistics parsed by FromJson, and
 * picks the avatar's image source in GetImage. social_id comes from the google_play_id key.
 * Together with the private avatar_url and default_avatar fields, it decides which image loader
 * GetImage calls.
 */
using System.Collections;

public class Player : TFCGameObjectWithId
{
    public string         nick_name                {get; private set;}
    public string         name                     {get; private set;}
    public string         social_id                { get; private set; }
	private string		  avatar_url;
	private bool		  default_avatar;
    public bool           club_member              {get; private set;}
    public Club           club                     {get; set;}
    public Experience     experience               {get; set;}
    public Wallet         wallet                   {get; set;}
    public int            catch_count              {get; private set;}
    public long           catch_weight             {get; private set;}
	public long			  catch_weight_last_week   { get; private set; }
	public int			  hourly_tournaments_won   { get; private set; }
    public string         joined_on                {get; private set;}
    public bool           is_payer                 {get; private set;}

	public override void FromJson (Hashtable data)
	{
		nick_name = (string)data["nick_name"];
		name = (string)data["name"];
		avatar_url = (string)data["avatar_url"];
		// Keys read by direct cast must be present with the right type. Keys guarded by
		// ContainsKey (google_play_id, club, wallet, is_payer) may be absent, and then the
		// property keeps its current value.
		default_avatar = JsonHelper.SafeBool(data, "default_avatar");
        if (data.ContainsKey("google_play_id"))
        {
            social_id = (string) data["google_play_id"];
        }
		club_member = (bool)data["club_member"];
        if (data.ContainsKey("club"))
        {
            this.club = JsonHelper.FromJson<Club>((Hashtable)data["club"]);
        }
		this.experience = JsonHelper.FromJson<Experience>((Hashtable)data["experience"]);
        if (data.ContainsKey("wallet"))
        {
            this.wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
        }
		catch_count = (int)data["catch_count"];
		catch_weight = JsonHelper.SafeLong(data, "catch_weight");
		catch_weight_last_week = JsonHelper.SafeLong(data, "catch_weight_last_week");
        hourly_tournaments_won = (int)data["hourly_tournaments_won"];
		joined_on = (string)data["joined_on"];
	    if (data.ContainsKey("is_payer"))
	    {
	        is_payer = (bool)data["is_payer"];
	    }
        id = (int)data["id"];
	}

	/// <summary>
	/// Uses the social image only when a social id exists and the avatar URL is empty or flagged as
	/// default. For example, with a social id set, avatar_url set and default_avatar false,
	/// avatar_url is loaded; with no social id, avatar_url is used even when empty.
	/// </summary>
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
