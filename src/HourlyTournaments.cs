/*
 * Holds hourly tournament ranks together with the remaining time and participation status. It is
 * parsed from JSON and then linked rank by rank.
 */
using System.Collections;

public class HourlyTournaments : TFCGameObject
{
    public HourlyTournaments()
    {

    }

    public HourlyTournamentRank[] hourly_tournament_ranks { get; private set; }
    public DHMS remaining_time { get; set; }
    public bool can_participate { get; private set; }
    public int required_xp_level { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        // hourly_tournament_ranks must already be set by FromJson, because the loop reads its
        // Length without a null check.
        for (int i = 0; (i < hourly_tournament_ranks.Length); i = (i + 1))
        {
            hourly_tournament_ranks[i].LinkObjectsById(globalObjects);
        }
    }

    public override void FromJson(Hashtable data)
    {
        hourly_tournament_ranks = JsonHelper.ArrayFromJson<HourlyTournamentRank>((ArrayList)data["hourly_tournament_ranks"]);
        remaining_time = JsonHelper.FromJson<DHMS>((Hashtable)data["remaining_time"]);
        can_participate = (bool)data["can_participate"];
        // required_xp_level is read only when participation is not allowed. When can_participate
        // is true, it stays 0 and the key may be absent.
        if (!(this.can_participate))
        {
            required_xp_level = (int)data["required_xp_level"];
        }
    }
}
