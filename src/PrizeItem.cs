using UnityEngine;

/// <summary>
/// One day of the daily prize window: the day number, its first reward and, for the prize
/// rewarded today, the today marker.
/// </summary>
public class PrizeItem : MonoBehaviour
{
    public UILabel lblDay;
    public QuestRewardItem reward;
    public GameObject todayMarker;

    public void SetData(DailyPrize prize)
    {
        lblDay.text = prize.day + string.Empty;
        todayMarker.SetActive(prize.rewarded_today);
        reward.gameObject.SetActive(prize.rewards.Length > 0);
        if (prize.rewards.Length > 0)
        {
            reward.SetReward(prize.rewards[0]);
        }
    }
}
