/// <summary>
/// Callback signature taking one ClubController.View value and returning nothing.
/// </summary>
public delegate void delOnChangeView(ClubController.View view);
