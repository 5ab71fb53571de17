/// <summary>
/// The quest is identified only by its int id, not by a quest object.
/// </summary>
public delegate void delOnClickIcon(int qID);
