using System;
using System.Collections;

/// <summary>
/// One message of the club message center: the state of a player's membership in a club.
/// </summary>
public class ClubMembership : TFCGameObject
{
    public enum Status
    {
        INVITED,
        INVITATION_REFUSED,
        INVITATION_CANCELLED,
        REQUESTED,
        REQUEST_REFUSED,
        REQUEST_CANCELLED,
        MEMBER,
        BANNED,
        LEFT
    }

    public Status          status       {get; private set;}
    public PlayerInRanking player       {get; private set;}
    public Club            club         {get; private set;}
    /// <summary>
    /// True when the message is addressed to the player's club, false when to the player.
    /// </summary>
    public bool            is_for_club  {get; private set;}

	/// <summary>
	/// "status" is the enum name; an unknown name throws.
	/// </summary>
	public override void FromJson (Hashtable data)
	{
		status = (Status)Enum.Parse(typeof(Status), (string)data["status"]);
		player = JsonHelper.FromJson<PlayerInRanking>((Hashtable)data["player"]);
		club = JsonHelper.FromJson<Club>((Hashtable)data["club"]);
		is_for_club = (bool)data["is_for_club"];
	}
}
