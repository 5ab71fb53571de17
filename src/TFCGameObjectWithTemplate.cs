using System;
using System.Collections;

/// <summary>
/// A server object built from two tables: the shared template of its kind (texts, fixed values)
/// and the data of this instance, whose keys take precedence.
/// </summary>
public class TFCGameObjectWithTemplate : TFCGameObjectWithId
{
    public string name { get; private set; }
    public string description { get; private set; }
    public string image_url { get; private set; }

    /// <summary>
    /// Without a separate template the data is its own template.
    /// </summary>
    public override void FromJson(Hashtable data)
    {
        FromJsonWithTemplate(data, data);
    }

    public virtual void FromJsonWithTemplate(Hashtable data, Hashtable template)
    {
        GetTranslations(template);
        TrySet(data, template, "id", (value) =>
        {
            id = JsonHelper.SafeInt(value);
        });
    }

    /// <summary>
    /// The template carries the texts already translated for the player's locale.
    /// </summary>
    protected void GetTranslations(Hashtable template)
    {
        name = (string)template["name"];
        description = (string)template["description"];
        image_url = (string)template["image_url"];
    }

    /// <summary>
    /// Hands the value of `key` to `setter`, taken from the data or else from the template. When
    /// neither has the key, nothing is assigned.
    /// </summary>
    protected void TrySet(Hashtable data, Hashtable template, string key, Action<object> setter)
    {
        if (data.ContainsKey(key))
        {
            setter(data[key]);
        }
        else if (template.ContainsKey(key))
        {
            setter(template[key]);
        }
    }
}
