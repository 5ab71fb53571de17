/// <summary>
/// The quest is identified only by its index in the quest list, not by a quest object.
/// </summary>
public delegate void delOnClickIcon(int questIndex);
