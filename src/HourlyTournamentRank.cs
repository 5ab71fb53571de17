/*
 * Pairs an hourly tournament with a player rank. FromJson parses both, while LinkObjectsById links
 * only the tournament, which must be non-null by that point.
 */
using System.Collections;

public class HourlyTournamentRank : TFCGameObject
{
    public HourlyTournamentRank() {

    }

    public HourlyTournament hourly_tournament { get; set; }
    public PlayerRank player_rank { get; set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        hourly_tournament.LinkObjectsById(globalObjects);
    }

    public override void FromJson(Hashtable data)
    {
        hourly_tournament = JsonHelper.FromJson<HourlyTournament>((Hashtable)data["hourly_tournament"]);
        player_rank = JsonHelper.FromJson<PlayerRank>((Hashtable)data["player_rank"]);
    }
}
