// Stand-in for the analytics backend: keeps the events it is sent, in memory, in the order they came.
using System.Collections.Generic;

public class AnalyticsEvent
{
    public string category;
    public string name;
    public Dictionary<string, object> fields;
}

public static class AnalyticsSink
{
    public static readonly List<AnalyticsEvent> events = new List<AnalyticsEvent>();

    public static void Send(string category, string name, Dictionary<string, object> fields)
    {
        events.Add(new AnalyticsEvent { category = category, name = name, fields = fields });
    }
}
