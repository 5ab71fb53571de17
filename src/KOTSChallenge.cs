/*
 * Holds a challenge's state, rewards, remaining time and winner, read from a JSON table whose
 * state string decides which other fields are present.
 */
using System.Collections;

public class KOTSChallenge : TFCGameObject
{

    public enum State
    {
        ACTIVE, ENDED, INACTIVE
    }
    public State     state    {get; set;}
	public Amount[]  rewards  {get; set;}
	public int       timeLeft {get; set;}
    public Club      winner   {get; set;}


    [NotInJSON]
    public bool IsActive { get { return state == State.ACTIVE; } }

	public override void FromJson (Hashtable data)
    {
        string stateStr = (string)data["state"];

        if (stateStr != null)
        {
            // Rewards are read only for ACTIVE and the winner only for ENDED; a missing or unknown
            // state leaves state and both fields unchanged.
            switch (stateStr)
            {
                case "ACTIVE":
                    state = State.ACTIVE;
                    rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList) data["rewards"]);
                    break;
                case "ENDED":
                    state = State.ENDED;
                    winner = JsonHelper.FromJson<Club>((Hashtable) data["winner"]);
                    break;
                case "INACTIVE":
                    state = State.INACTIVE;
                    break;
            }
        }

		// timeLeft is read in every case and is unboxed directly, so the key must hold an int.
		timeLeft = (int) data["timeLeft"];

    }
}
