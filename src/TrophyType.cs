using System.Collections;

/// <summary>
/// Template of a trophy: its id with the translated name and description and its image.
/// </summary>
public class TrophyType : TFCGameObjectWithTemplate
{
	public override void FromJsonWithTemplate(Hashtable data, Hashtable template)
	{
		GetTranslations(template);
		TrySet(data, template, "id", obj => this.id = JsonHelper.SafeInt(obj));
	}
}
