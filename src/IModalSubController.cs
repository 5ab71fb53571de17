/// <summary>
/// Contract for sub-controllers that are switched on and off through Activate and Deactivate.
/// </summary>
public interface IModalSubController
{
    void Activate();
    void Deactivate();
}
