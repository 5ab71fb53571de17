/*
 * Describes one gear template (rod, line, bait, hook, gadget or bycatch) built from a JSON data
 * table merged with a template table, then linked to shared global objects. FromJsonWithTemplate
 * reads the type string first and uses it to pick which kind-specific fields to read. It then
 * reads the common fields, several of which depend on the type or on flags read earlier.
 * LinkObjectsById resolves ids inside attractions, requirements and the unlock lock, so it must
 * run after parsing. GetAttractionForFishType looks up the parsed attractions for baits and hooks.
 */
using System;
using System.Collections;
using UnityEngine;

// This represents a 'template' of gears which will be linked to each gear owned by players

public class ItemType : TFCGameObjectWithTemplate
{
	public ItemType()
	{
		// Gives max_fish_weight a default of 2000 by writing the backing field directly, bypassing
		// the setter; it stays 2000 if parsing never assigns the property.
		_max_fish_weight = 2000;
	}

	public enum Type
	{
		ROD, LINE, BAIT, HOOK, GADGET, BYCATCH
	}
	
	public Type type {get; private set;}

    public bool usable_at_spot { get; private set; }
    public bool repairable { get; private set; }
    public bool can_use { get; private set; }
    public bool unlockable { get; private set; }
    public Lock unlock { get; private set; }
    public Requirement[] requirements { get; private set; }
    public InitialCondition initial_condition { get; private set; }

    // Gadget properties

    public enum GadgetType
	{
		UNKNOWN, 
		REELBOOSTER, 
		LINEREPAIRKIT, 
		RODREPAIRKIT, 
		XPBOOSTER, 
		SCBOOSTER, 
		FISHRADAR, 
		PLUMB, 
		FLOATER, 
		BOATHIRE, 
		HOOK_OR_BAIT // Only for UI
	}
	
	public GadgetType gadget_type {get; private set;}
	
	public int         repairs_percent     {get; private set;}
	public int         xp_boost_percent    {get; private set;}
	public int         sc_boost_percent    {get; private set;}
	public float       reel_speed_bonus    {get; private set;}
    public float       attraction_radius_offset { get; private set; }
    public int min_fish_weight { get; private set; }

	// Properties shared between rods and lines
	private int _max_fish_weight;
	public int max_fish_weight 
	{
		get {return _max_fish_weight;}
		// A zero from JSON is replaced by 1000 with a warning, so the value is never 0 once
		// assigned; any other value, negative included, is stored as given.
		private set
		{
			if (value == 0)
			{
				Debug.LogWarning("Max fish weight cannot be 0, setting to 1000gr!");
				_max_fish_weight = 1000;
			}
			else
			{
				_max_fish_weight = value;
			}
		}
	}
	
	// Rod properties

	private int _length;
	public int length 
	{
		get {return _length;}
		// A zero length is replaced by 50 with a warning; any other value is stored unchanged. The
		// field starts at 0 until it is assigned.
		private set
		{
			if (value == 0)
			{
				Debug.LogWarning("Line length cannot be 0!");
				_length = 50;
			}
			else
			{
				_length = value;
			}
		}
	}
	public int         max_cast_distance      {get; private set;}
	public float       reel_speed             {get; private set;}
	
	// Bait properties

	public float       attraction_radius      {get; private set; }
	public float       attraction_fall_off    {get; private set;}
	public Attraction[] attractions      {get; private set;}
	
	/// <summary>
	/// Each of the three linked members may be null when it was not set for this item kind, so
	/// every one is checked before linking.
	/// </summary>
	public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
	{
		if (attractions != null)
		{
			for (int i = 0; i < attractions.Length; i++)
			{
				attractions[i].LinkObjectsById(globalObjects);
			}
		}

	    if (requirements != null)
	    {
            for(int i = 0; i < requirements.Length ; i++)
            {
                requirements[i].LinkObjectsById(globalObjects);
            }
        }

        if (unlock != null)
        {
            unlock.LinkObjectsById(globalObjects);
        }
	}
	
	// Use only for baits and hooks
	public float GetAttractionForFishType(FishType fishType)
	{
		// Items other than baits and hooks, and items with no attractions, have an attraction of 0
		// for every fish type.
		if ((type != Type.BAIT && type != Type.HOOK) || attractions == null)
		{
			return 0;
		}
		
		// Linear scan by fish type id; the first matching entry wins if ids repeat, and no match
		// yields 0.
		for (int i = 0; i < attractions.Length; i++)
		{
			if (attractions[i].fish_type_id == fishType.id)
			{
				return attractions[i].attraction;
			}
		}
		
		return 0;
	}
	
	public override string ToString()
	{
		string output = string.Format("type={0}, name={1}, condition={2}", type, name, initial_condition);
		
		// Only attractions above 0 are appended, each on its own line after the Attractions:
		// label; the label appears even when none qualify.
		if (attractions != null)
		{
			output += "Attractions:";
			for (int i = 0; i < attractions.Length; i++)
			{
				if (attractions[i].attraction > 0)
				{
					output+="\n"+attractions[i];
				}
			}
		}
		
		return output;
	}

	/// <summary>
	/// Order matters here: the type string must be read before the switch, and unlockable before
	/// the unlock check, because later steps test values set by earlier ones.
	/// </summary>
	public override void FromJsonWithTemplate(Hashtable data, Hashtable template)
	{
		GetTranslations(template);
        TrySet(data, template, "id", (obj) =>
        {
            id = JsonHelper.SafeInt(obj);
        });

		// This local type shadows the type property, so the property is always written as
		// this.type below.
		string type = null;
		string gadgetType = null;
		TrySet(data, template, "type", (obj) =>
		{
			type = (string)obj;
		});

		// A null or unrecognised type string matches no case, so this.type keeps its current
		// value, which is ROD on a fresh instance, and no kind-specific fields are read.
		switch (type)
		{
		case "ROD":
			this.type = Type.ROD;
			TrySet(data, template, "max_cast_distance", (obj) =>
			{
				this.max_cast_distance = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "max_fish_weight", (obj) =>
			{
				this.max_fish_weight = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "reel_speed", (obj) =>
			{
				this.reel_speed = JsonHelper.SafeFloat(obj);
			});
			break;
		case "LINE":
			this.type = Type.LINE;
			TrySet(data, template, "length", (obj) =>
			{
				this.length = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "max_fish_weight", (obj) =>
			{
				this.max_fish_weight = JsonHelper.SafeInt(obj);
			});
			break;
		case "BAIT":
			this.type = Type.BAIT;
			TrySet(data, template, "attraction_radius", (obj) =>
			{
				this.attraction_radius = JsonHelper.SafeFloat(obj);
			});
			TrySet(data, template, "attraction_fall_off", (obj) =>
			{
				this.attraction_fall_off = JsonHelper.SafeFloat(obj);
			});
			TrySet(data, template, "attractions", (obj) =>
			{
				this.attractions = JsonHelper.ArrayFromJson<Attraction>((ArrayList)obj);
			});
			break;
		case "HOOK":
			this.type = Type.HOOK;
		    TrySet(data, template, "attraction_radius_offset", (obj) =>
		    {
                this.attraction_radius_offset = JsonHelper.SafeFloat(obj);
			});		    
            TrySet(data, template, "min_fish_weight", (obj) =>
			{
				this.min_fish_weight = JsonHelper.SafeInt(obj);
			});
            TrySet(data, template, "max_fish_weight", (obj) =>
            {
                this.max_fish_weight = JsonHelper.SafeInt(obj);
            });
            TrySet(data, template, "attractions", (obj) =>
			{
				this.attractions = JsonHelper.ArrayFromJson<Attraction>((ArrayList)obj);
			});
			break;
		case "GADGET":
			this.type = Type.GADGET;

			TrySet(data, template, "gadget_type", (obj) =>
			{
				gadgetType = (string)obj;
			});
			// Gadget strings are mapped case by case; HOOK_OR_BAIT is not among them, and an
			// unmatched or missing string leaves gadget_type at its current value, which is
			// UNKNOWN on a fresh instance.
			if (gadgetType != null)
			{
				switch (gadgetType)
				{
				case "UNKNOWN":
					this.gadget_type = GadgetType.UNKNOWN;
					break;
				case "REELBOOSTER":
					this.gadget_type = GadgetType.REELBOOSTER;
					break;
				case "LINEREPAIRKIT":
					this.gadget_type = GadgetType.LINEREPAIRKIT;
					break;
				case "RODREPAIRKIT":
					this.gadget_type = GadgetType.RODREPAIRKIT;
					break;
				case "XPBOOSTER":
					this.gadget_type = GadgetType.XPBOOSTER;
					break;
				case "SCBOOSTER":
					this.gadget_type = GadgetType.SCBOOSTER;
					break;
				case "FISHRADAR":
					this.gadget_type = GadgetType.FISHRADAR;
					break;
				case "PLUMB":
					this.gadget_type = GadgetType.PLUMB;
					break;
				case "FLOATER":
					this.gadget_type = GadgetType.FLOATER;
					break;
				case "BOATHIRE":
					this.gadget_type = GadgetType.BOATHIRE;
					break;
				}
			}

			TrySet(data, template, "repairs_percent", (obj) =>
			{
				this.repairs_percent = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "xp_boost_percent", (obj) =>
			{
				this.xp_boost_percent = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "sc_boost_percent", (obj) =>
			{
				this.sc_boost_percent = JsonHelper.SafeInt(obj);
			});
			TrySet(data, template, "reel_speed_bonus", (obj) =>
			{
				this.reel_speed_bonus = JsonHelper.SafeFloat(obj);
			});
			break;
		case "BYCATCH":
			this.type = Type.BYCATCH;
			break;
		}

		TrySet(data, template, "usable_at_spot", (obj) =>
		{
			this.usable_at_spot = JsonHelper.SafeBool(obj);
		});
		// Bycatch items skip the repair, unlock and condition fields, so unlockable stays false on
		// a fresh instance and the unlock block below is not read for them.
		if (this.type != Type.BYCATCH)
		{
			TrySet(data, template, "repairable", (obj) =>
			{
				this.repairable = JsonHelper.SafeBool(obj);
			});
            TrySet(data, template, "unlockable", (obj) =>
            {
                this.unlockable = JsonHelper.SafeBool(obj);
            });
            TrySet(data, template, "initial_condition", (obj) =>
			{
				this.initial_condition = JsonHelper.FromJson<InitialCondition>((Hashtable)obj);
			});
		}

		TrySet(data, template, "can_use", (obj) =>
		{
			this.can_use = JsonHelper.SafeBool(obj);
		});

		// unlock is only read when unlockable was set true above; otherwise it stays null, which
		// LinkObjectsById tolerates.
		if (unlockable)
		{
			TrySet(data, template, "unlock", (obj) =>
			{
				this.unlock = JsonHelper.FromJson<Lock>((Hashtable)obj);
			});
		}

		TrySet(data, template, "requirements", (obj) =>
		{
			this.requirements = JsonHelper.ArrayFromJson<Requirement>((ArrayList)obj);
		});
	}
}
