/// <summary>
/// Callbacks reporting whether a message item was accepted, and reporting a GameError.
/// </summary>
public delegate void delOnMessageItemProcessed(MessageItem mi, ClubMembership cm, bool accepted);
public delegate void delOnCommError(GameError error);
