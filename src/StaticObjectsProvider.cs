using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the static offer templates (texts, images, fixed values) that the server sends once, and
/// builds offers from the short per-player offer data that refers to them by id.
/// </summary>
public class StaticObjectsProvider
{
    private static StaticObjectsProvider _instance;
    private Dictionary<int, Hashtable> offerTemplates = new Dictionary<int, Hashtable>();

    public static StaticObjectsProvider GetInstance()
    {
        if (_instance == null)
        {
            _instance = new StaticObjectsProvider();
        }
        return _instance;
    }

    /// <summary>
    /// A template with an id already known replaces the old one.
    /// </summary>
    public void AddOfferTemplates(ArrayList templates)
    {
        foreach (Hashtable template in templates)
        {
            offerTemplates[(int)template["id"]] = template;
        }
    }

    /// <summary>
    /// Data whose id has no template is its own template.
    /// </summary>
    public Offer MakeOfferWith(Hashtable data)
    {
        Hashtable template;
        if (!offerTemplates.TryGetValue((int)data["id"], out template))
        {
            template = data;
        }
        Offer offer = new Offer();
        offer.FromJsonWithTemplate(data, template);
        return offer;
    }
}
