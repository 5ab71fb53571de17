using System;
using System.Collections;

/// <summary>
/// One answer of the chat server: a text or catch line of a room, or a notice about the
/// connection, a room, a player's presence, an ignored player or a mute.
/// </summary>
public class ChatMessage : TFCGameObject
{
    public enum Type
    {
        TEXT, CATCH, MUTED, CONNECTED, DISCONNECTED, ERROR, JOINED, LEFT, PRESENCE, IGNORED
    }

    public Type     type              {get; private set;}
    public int      roomId            {get; private set;}
    /// <summary>
    /// The text; for JOINED the room name, for ERROR the reason. ChatController fills it for CATCH and MUTED.
    /// </summary>
    public string   message           {get; set;}
    public int      playerId          {get; private set;}
    public string   playerName        {get; private set;}
    public string   playerAvatarUrl   {get; private set;}
    public string   playerSocialId    {get; private set;}
    public string   language          {get; private set;}
    public string   fishType          {get; private set;}
    public int      weight            {get; private set;}
    public int      rarity            {get; private set;}
    /// <summary>
    /// Presence: 0 offline, 1 online, 2 fishing at a spot.
    /// </summary>
    public int      status            {get; private set;}
    public DateTime timestamp         {get; private set;}
    public DateTime muted_until       {get; private set;}
    public bool     treat_as_cheater  {get; private set;}
    public bool     forceOpenChat     {get; private set;}

    [NotInJSON]
    public TimeSpan age { get { return DateTime.Now - timestamp; } }

	/// <summary>
	/// type is required; every other key is optional. Times come as Unix seconds and are kept as
	/// local time; a missing timestamp stays DateTime.MinValue.
	/// </summary>
	public override void FromJson (Hashtable data)
	{
		type = (Type)Enum.Parse(typeof(Type), (string)data["type"]);
		roomId = JsonHelper.SafeInt(data, "room_id");
		message = (string)data["message"];
		playerId = JsonHelper.SafeInt(data, "player_id");
		playerName = (string)data["player_name"];
		playerAvatarUrl = (string)data["player_avatar_url"];
		playerSocialId = (string)data["player_social_id"];
		language = (string)data["language"];
		fishType = (string)data["fish_type"];
		weight = JsonHelper.SafeInt(data, "weight");
		rarity = JsonHelper.SafeInt(data, "rarity");
		status = JsonHelper.SafeInt(data, "status");
		if (data.ContainsKey("timestamp"))
		{
			timestamp = DateTimeOffset.FromUnixTimeSeconds(JsonHelper.SafeLong(data, "timestamp")).LocalDateTime;
		}
		if (data.ContainsKey("muted_until"))
		{
			muted_until = DateTimeOffset.FromUnixTimeSeconds(JsonHelper.SafeLong(data, "muted_until")).LocalDateTime;
		}
		treat_as_cheater = JsonHelper.SafeBool(data, "treat_as_cheater");
		forceOpenChat = JsonHelper.SafeBool(data, "force_open_chat");
	}

	/// <summary>
	/// Loads the sender's avatar; without an avatar URL and with socialFallback, the social image
	/// of playerSocialId instead.
	/// </summary>
	public void GetAvatarImage(delOnImageLoaded callback, bool socialFallback)
	{
		if (socialFallback && string.IsNullOrEmpty(playerAvatarUrl) && !string.IsNullOrEmpty(playerSocialId))
		{
			ImageProxy.GetSocialImage(playerSocialId, callback);
		}
		else
		{
			ImageProxy.GetImage(playerAvatarUrl, callback);
		}
	}
}
