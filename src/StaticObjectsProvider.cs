using System.Collections;

/// <summary>
/// Builds game objects that the server sends inside other answers, such as the offer of an event.
/// </summary>
public class StaticObjectsProvider
{
    private static StaticObjectsProvider _instance;

    public static StaticObjectsProvider GetInstance()
    {
        if (_instance == null)
        {
            _instance = new StaticObjectsProvider();
        }
        return _instance;
    }

    /// <summary>
    /// The offer data carries its own texts and values, so it is its own template.
    /// </summary>
    public Offer MakeOfferWith(Hashtable data)
    {
        Offer offer = new Offer();
        offer.FromJsonWithTemplate(data, data);
        return offer;
    }
}
