/// <summary>
/// Callback signature taking a single PlayerInRanking and returning nothing.
/// </summary>
public delegate void delOnButtonListener(PlayerInRanking player);
