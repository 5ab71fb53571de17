/*
 * Holds a base integer, a boost percentage and the boosted result. All three are read through
 * JsonHelper.SafeInt exactly as the JSON supplies them, and none is computed here.
 */
using System.Collections;
using TheFishingClub.Analytics;

public class BoostedValue : TFCGameObject {

    public int value { get; private set; }

    public int boost_percent { get; private set; }

    public int boosted_value { get; private set; }

    public BoostedValue() { }

    public override void FromJson(Hashtable data)
    {
        value = JsonHelper.SafeInt(data, "value");
        boost_percent = JsonHelper.SafeInt(data, "boost_percent");
        boosted_value = JsonHelper.SafeInt(data, "boosted_value");
    }
}
