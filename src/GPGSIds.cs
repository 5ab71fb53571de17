/// <summary>
/// Static class exposing one string constant, event_myevent, for code elsewhere to reference.
/// </summary>
public static class GPGSIds
{
    public const string event_myevent = "GPGS_EVENT_ID_PLACEHOLDER";
}
