/// <summary>
/// Window contract: show with an int array, hide, receive a TFCGameObject, and answer HasSign.
/// </summary>
public interface IModalWindow
{
    void OnShow( int[] param );
    void OnHide();
    void SetData( TFCGameObject data );
    bool HasSign();
}
