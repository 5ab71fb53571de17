/*
 * Describes a purchasable offer built from a data table merged with a template: current and base
 * pricing, granted amounts, availability flags and requirements. Each field is passed to TrySet
 * together with both tables and a setter lambda.
 */
using System.Collections;

public class Offer : TFCGameObjectWithTemplate
{
	public Pricing pricing { get; private set; }
    public Pricing base_pricing { get; private set; }
    public Amount[] positions {get; private set;}

	public bool available_at_spot { get; private set; }

	public bool can_buy {get; private set;}
	public bool requirements_met {get; private set;}
	public Requirement[] requirements {get; private set;}

	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		// positions and requirements are iterated without null checks, so FromJsonWithTemplate
		// must have set both before linking; the pricing objects are not linked here.
		for (int i = 0; i < positions.Length; i++)
		{
			positions[i].LinkObjectsById(globalObjects);
		}

		for (int i = 0; i < requirements.Length; i++)
		{
			requirements[i].LinkObjectsById(globalObjects);
		}
	}

    public override void FromJsonWithTemplate(Hashtable data, Hashtable template)
	{
		// GetTranslations is given the template before any field is set.
		GetTranslations(template);
        TrySet(data, template, "id", (obj) =>
        {
            this.id = JsonHelper.SafeInt(obj);
        });
		TrySet(data, template, "pricing", (obj) =>
		{
			this.pricing = JsonHelper.FromJson<Pricing>((Hashtable)obj);
		});
        TrySet(data, template, "base_pricing", (obj) =>
        {
            this.base_pricing = JsonHelper.FromJson<Pricing>((Hashtable)obj);
        });
		TrySet(data, template, "positions", (obj) =>
		{
			this.positions = JsonHelper.ArrayFromJson<Amount>((ArrayList)obj);
		});


		TrySet(data, template, "available_at_spot", (obj) =>
		{
		    this.available_at_spot = JsonHelper.SafeBool(obj);
		});
		
		TrySet(data, template, "can_buy", (obj) =>
		{
			this.can_buy = JsonHelper.SafeBool(obj);
		});
		TrySet(data, template, "requirements_met", (obj) =>
		{
			this.requirements_met = JsonHelper.SafeBool(obj);
		});
		TrySet(data, template, "requirements", (obj) =>
		{
			this.requirements = JsonHelper.ArrayFromJson<Requirement>((ArrayList)obj);
		});
	}
}
