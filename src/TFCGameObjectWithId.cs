/// <summary>
/// A server object with its own numeric id.
/// </summary>
public class TFCGameObjectWithId : TFCGameObject
{
    public int id { get; set; }
}
