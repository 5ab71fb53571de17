/*
 * Shows a countdown in days, hours and minutes, built from the remaining time held by the shared
 * interface object. Each frame it compares that value with the last snapshot. On a change it
 * reloads the total seconds and skips that frame; otherwise it counts down locally by the frame
 * time and rewrites the labels only when a displayed part changes.
 */
using UnityEngine;

public class ContestTimer : MonoBehaviour
{

    public UILabel days;
    public UILabel hours;
    public UILabel minutes;

    FishingClubInterface _interface;
    double currentTimeLeft;

    DHMS lastTime;
    /// <summary>
    /// Starting at -1, which no computed value can match, makes the first countdown frame always
    /// write the labels.
    /// </summary>
    int oldD = -1;
    int oldH = -1;
    int oldM = -1;
    const int SECONDS_PER_DAY = 86400;
    const int SECONDS_PER_HOUR = 3600;

    void Awake()
    {
        _interface = FishingClubInterface.GetInstance();
    }

    void Start()
    {

    }

    bool CheckNewTime()
    {
        // A null snapshot means no time has been read yet, so it reports a change.
        if (lastTime == null)
        {
            return true;
        }
        else
        {
            var remainingTime = _interface.remaining_time;
            if (lastTime.days != remainingTime.days || lastTime.hours != remainingTime.hours || lastTime.minutes != remainingTime.minutes || lastTime.seconds != remainingTime.seconds)
            {
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        if (_interface != null)
        {
            if (CheckNewTime())
            {
                var remaining_time = _interface.remaining_time;
                if (remaining_time != null)
                {
                    // For example, 1 day, 2 hours, 3 minutes and 4 seconds give 86400 + 7200 + 180
                    // + 4 = 93784 seconds.
                    currentTimeLeft = remaining_time.days * SECONDS_PER_DAY + remaining_time.hours * SECONDS_PER_HOUR + remaining_time.minutes * 60 + remaining_time.seconds;
                    lastTime = remaining_time;
                }
                return;
            }
            // Clamped at zero so the display stops at 00 and never goes negative.
            currentTimeLeft = System.Math.Max(0d, currentTimeLeft - Time.deltaTime);
            var timeleft = (float)currentTimeLeft;
            // Tracing 93784 seconds: days = 1; hours = floor(7384 / 3600) = 2; minutes = floor(184
            // / 60) = 3. Seconds are not displayed.
            var days = Mathf.FloorToInt(timeleft / SECONDS_PER_DAY);
            var hours = Mathf.FloorToInt((timeleft - days * SECONDS_PER_DAY) / SECONDS_PER_HOUR);
            var minutes = Mathf.FloorToInt((timeleft - days * SECONDS_PER_DAY - hours * SECONDS_PER_HOUR) / 60);
            if (oldD != days || oldH != hours || oldM != minutes)
            {
                this.days.text = days.ToString("D2") + Localization.Get("abbrDay");
                this.hours.text = hours.ToString("D2") + Localization.Get("abbrHour");
                this.minutes.text = minutes.ToString("D2") + Localization.Get("abbrMinute");
                oldD = days;
                oldH = hours;
                oldM = minutes;
            }
        }

    }

}
