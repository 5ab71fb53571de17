using System.Collections;

/// <summary>
/// A span of time as the server sends it: days, hours, minutes and seconds.
/// </summary>
public class DHMS : TFCGameObject
{
    public int days { get; private set; }
    public int hours { get; private set; }
    public int minutes { get; private set; }
    public int seconds { get; private set; }

    /// <summary>
    /// The whole span in seconds: 1 d 2 h 3 m 4 s gives 93784.
    /// </summary>
    public float totalTimeSeconds
    {
        get { return days * 86400 + hours * 3600 + minutes * 60 + seconds; }
    }

    /// <summary>
    /// The span less the given seconds, in whole seconds rounded up so that it reaches zero only when
    /// all is gone: 1 h less 90.5 s gives 0d 00:58:30.
    /// </summary>
    public DHMS Less(float elapsed)
    {
        int left = System.Math.Max(0, (int)System.Math.Ceiling(totalTimeSeconds - elapsed));
        return new DHMS { days = left / 86400, hours = left / 3600 % 24, minutes = left / 60 % 60, seconds = left % 60 };
    }

    public override string ToString()
    {
        return string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", days, hours, minutes, seconds);
    }

    public override void FromJson(Hashtable data)
    {
        days = (int)data["days"];
        hours = (int)data["hours"];
        minutes = (int)data["minutes"];
        seconds = (int)data["seconds"];
    }
}
