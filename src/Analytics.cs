using System.Collections.Generic;

namespace TheFishingClub.Analytics
{
    public enum ResourceFlowType
    {
        Source,
        Sink
    }

    public enum ProgressionStatus
    {
        Started,
        Completed
    }

    /// <summary>
    /// Game analytics: design events with an optional value, progression steps, currency
    /// earned or spent, and real-money transactions, each sent to the analytics backend.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// A colon-separated event id such as "Catch:Fish:AtSpot:3", with an optional value.
        /// </summary>
        public static void CustomEvent(string eventId, float? value = null)
        {
            var fields = new Dictionary<string, object>();
            if (value.HasValue)
                fields["value"] = value.Value;
            AnalyticsSink.Send("design", eventId, fields);
        }

        public static void ProgressionEvent(ProgressionStatus status, string progression, string step)
        {
            AnalyticsSink.Send("progression", progression + ":" + step, new Dictionary<string, object> {
                { "status", status.ToString() }
            });
        }

        /// <summary>
        /// Currency ("GOLDFISH" or "CASH") gained (Source) or spent (Sink), and on what.
        /// </summary>
        public static void ResourceEvent(ResourceFlowType flow, string currency, float amount, string itemType, string itemId)
        {
            AnalyticsSink.Send("resource", flow + ":" + currency + ":" + itemType + ":" + itemId, new Dictionary<string, object> {
                { "flow", flow.ToString() },
                { "currency", currency },
                { "amount", amount },
                { "item_type", itemType },
                { "item_id", itemId }
            });
        }

        /// <summary>
        /// A store purchase; amount is in hundredths of the currency.
        /// </summary>
        public static void Transaction(string productId, int amount, string currency, string receipt, string signature)
        {
            AnalyticsSink.Send("business", productId, new Dictionary<string, object> {
                { "amount", amount },
                { "currency", currency },
                { "receipt", receipt },
                { "signature", signature }
            });
        }
    }
}
