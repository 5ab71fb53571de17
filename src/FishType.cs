/*
 * Holds one fish species' catch and swim tuning values, and supplies static lookups from rarity or
 * species names to display colours. Instance properties have private setters, so only the id/type
 * constructor and FromJsonWithTemplate write them. FromJsonWithTemplate hands each JSON key and a
 * setter to the inherited TrySet. The rarity helpers read two parallel arrays with one shared
 * index. Species colours come from a dictionary built once, when the type is first used, partly
 * through UIntToColor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FishType : TFCGameObjectWithTemplate {
	/*--------------------------------*/
	// NON FIELD PROPERTIES
	public string type {get; private set;} //unique per fish
	public string rarity {get; private set;}
	/*--------------------------------*/
	// FIELDS IN TFC API
	public float reel_par_time {get; private set;}
	public float lose_interest_chance_attracted {get; private set;}
	public float lose_interest_chance_nibble {get; private set;}
	public float bite_chance {get; private set;}
	// SWIM ATTRIBUTES
	public float min_speed {get; private set;}
	public float avg_speed {get; private set;}
	public float max_speed {get; private set;}
	public float speed_decrease {get; private set;}
	public float speed_recover {get; private set;}
	public float swim_angle_range {get; private set;}
	public float strike_duration {get; private set;}
	public float change_dir_time {get; private set;}
	public float sprint_chance {get; private set;}
	public float sprint_speed_modifier {get; private set;}
	public float tension_offset {get; private set;}
	public bool predator {get; private set;}
	/*--------------------------------*/

	public bool isSnakeLike;

	/// <summary>
	/// Leaves every JSON-backed property at its default (0, false or null) until
	/// FromJsonWithTemplate runs.
	/// </summary>
	public FishType(){}
	
	/// <summary>
	/// Sets only id and type; rarity and every tuning value stay at their defaults.
	/// </summary>
	public FishType(int id, string type) {
		this.id = id;
		this.type = type;
	}
	/// <summary>
	/// A name's position here is its rarity index. RARITY_TEXT_COLORS is read with the same index,
	/// so both arrays must keep the same order.
	/// </summary>
	static readonly string[] RARITIES = 
	{
		"COMMON",
		"UNCOMMON",
		"RARE",
		"LEGENDARY",
		"EPIC",
	};

	/// <summary>
	/// Matched to RARITIES by position: index 2 ("RARE") picks the third tag. A rarity added
	/// without a tag makes GetRarityTextColor return an empty string for it.
	/// </summary>
	static readonly string[] RARITY_TEXT_COLORS = 
	{
		"[505050]",
		"[208020]",
		"[0040a0]",
		"[a04080]",
		"[e06000]",
	};

	public static int GetRarityIndex(string s)
	{
		// The input is upper-cased, so "rare" finds "RARE" and yields 2. An unknown name yields -1
		// from Array.IndexOf, and a null argument throws in ToUpper.
		return Array.IndexOf(RARITIES, s.ToUpper());
	}

	public static string GetRarity(int i)
	{
		// Inverse of GetRarityIndex: any index outside the array gives null instead of throwing.
		if (i >= 0 && i < RARITIES.Length)
		{
			return RARITIES[i];
		}
		return null;
	}

	public static string GetRarityTextColor(string s)
	{
		// Reuses the name lookup, so "legendary" maps to index 3 and its tag. The bounds test
		// catches -1 for unknown names and any index past the tag array.
		int index = GetRarityIndex(s);
		if (index >= 0 && index < RARITY_TEXT_COLORS.Length)
		{
			return RARITY_TEXT_COLORS[index];
		}
		return string.Empty;
	}

	public static string GetRarityTextColor(int i)
	{
		if (i >= 0 && i < RARITY_TEXT_COLORS.Length)
		{
			return RARITY_TEXT_COLORS[i];
		}
		return string.Empty;
	}

	/// <summary>
	/// Reads the low 24 bits as 0xRRGGBB. Each shift moves one byte to the bottom, and the (byte)
	/// cast keeps just those 8 bits. For example, 0xFF8000 gives r = 255/255 = 1, g = 128/255 ≈
	/// 0.502 and b = 0. The top byte is discarded, and the three-argument Color constructor sets
	/// alpha to 1.
	/// </summary>
	private static Color UIntToColor(uint color)
	{
		float r = (byte)(color >> 16) / 255.0f;
		float g = (byte)(color >> 8) / 255.0f;
		float b = (byte)(color >> 0) / 255.0f;
		return new Color(r, g, b);
	}

	/// <summary>
	/// Keys must be lower-case, because GetSpeciesColor lowercases its argument before the lookup.
	/// The collection initializer calls Add, so a duplicate key throws during type initialization
	/// and breaks the first use of FishType.
	/// </summary>
	static readonly Dictionary<string, Color> SPECIES_COLORS = new Dictionary<string, Color>() {
		{ "roach",          new Color(1, 1, 0) },
		{ "rudd",           new Color(0, 0, 1) },
		{ "white bream",    new Color(1, 1, 1) },
		{ "rainbow trout",  new Color(1, 0.2f, 0.5f) },
		{ "greyling",       new Color(0.5f, 0.6f, 0) },
		{ "perch",          new Color(0, 1, 0) },
		{ "zander",         new Color(1, 0, 0) },
		{ "mirror carp",    new Color(1, 0.7f, 0) },
		{ "vimba bream",    new Color(0.8f, 0, 1) },
		{ "pike",           new Color(0, 1, 1) },
		{ "black pike",     new Color(0.4f, 0.4f, 0.4f) },
		{ "nase",           new Color(0.8f, 0.6f, 0.6f) },
		{ "eel",            new Color(1.0f, 0.5f, 0.5f) },
		{ "catfish",        new Color(0.33f, 0.66f, 0.5f) },
		{ "asp",            new Color(0.5f, 0.66f, 1) },

		{ "mahimahi",       UIntToColor(0xffffb300) },
		{ "yellowfintuna",  UIntToColor(0xffff6800)},
		{ "barracuda",      UIntToColor(0xff803e75)},
		{ "blackgrouper",   UIntToColor(0xff817066)},
		{ "bluemarlin",     UIntToColor(0xffa6bdd7)},
		{ "muttonsnapper",  UIntToColor(0xff007d34)},
		{ "makoshark",      UIntToColor(0xffff7a5c)},
		{ "snook",          UIntToColor(0xfff6768e)},
		{ "sailfish",       UIntToColor(0xff53377a)},
		{ "permit",         UIntToColor(0xffcea262)},
		{ "redsnapper",     UIntToColor(0xffc10020)},
		{ "tarpon",         UIntToColor(0xfff13a13)},
		{ "amberjack",      UIntToColor(0xff93aa00)},
		{ "bluefintuna",    UIntToColor(0xff00538a)},
		{ "atlanticbonito", UIntToColor(0xff593315)},
		{ "crevallejack",   UIntToColor(0xff00a4a7)},
		{ "cuberasnapper",  UIntToColor(0xfffedd00)},
		{ "redfish",        UIntToColor(0xff2d2926)},
		{ "stripedmarlin",  UIntToColor(0x006eceb2)},
		{ "swordfish",      UIntToColor(0xff74d1ea)},
		{ "wahoo",          UIntToColor(0xff44d62c)},
		{ "whitemarlin",    UIntToColor(0xffe0e0e0)},

		{ "bluegill",       UIntToColor(0xffa6bdd7)},
		{ "whitefish",      new Color(1, 1, 1)},
		{ "walleye",        UIntToColor(0xffffb300)},
		{ "burbot",         UIntToColor(0xff803e75)},
		{ "laketrout",      UIntToColor(0xffff7a5c)},
		{ "browntrout",     new Color(0.8f, 0.6f, 0.6f)},
		{ "steelhead",      UIntToColor(0xfff13a13)},
		{ "chinooksalmon",  UIntToColor( 0xff593315	)},
		{ "cohosalmon",     UIntToColor(0xff44d62c)},
		{ "northernpike",   UIntToColor( 0xff00a4a7	)},
		{ "crappie",         UIntToColor(0xffff6800)},
		{ "smallmouthbass",  UIntToColor(0xff817066)},
		{ "largemouthbass",   UIntToColor(0xff007d34)},
		{ "muskie",           UIntToColor(0xfff6768e)},
		{ "longnosegar",      UIntToColor(0xff53377a)},
		{ "auroratrout",      UIntToColor(0xffcea262)},
		{ "lakesturgeon",     UIntToColor(0xffc10020)},

		{ "minisub",          UIntToColor(0x80ffff00)},
		{ "elephantfish",     UIntToColor(0xffa6bdd7)},

		{ "labeo",            UIntToColor(0xffffb300)},
		{ "chessa",           UIntToColor(0xff803e75)},
		{ "lionhead",         UIntToColor(0xffff7a5c)},
		{ "bichir",           new Color(0.8f, 0.6f, 0.6f)},
		{ "electriccatfish",  UIntToColor(0xfff13a13)},
		{ "arowana",          UIntToColor( 0xff593315	)},
		{ "tigerfish",        UIntToColor(0xff44d62c)},
		{ "goliathtigerfish", UIntToColor( 0xff00a4a7	)},
		{ "kambacatfish",     UIntToColor(0xffff6800)},
	};

	/// <summary>
	/// The lookup ignores case but not spacing: "Rainbow Trout" finds "rainbow trout", while
	/// "RainbowTrout" falls through to white. Unknown species get Color.white; a null name throws
	/// in ToLower.
	/// </summary>
	public static Color GetSpeciesColor(string s)
	{
		s = s.ToLower();
		if (SPECIES_COLORS.ContainsKey(s))
			return SPECIES_COLORS[s];
		return Color.white;
	}

	/// <summary>
	/// FromJsonWithTemplate neither reads nor writes this property, isSnakeLike or
	/// idleSwimAngleRange. They keep their initial values until other code assigns them.
	/// </summary>
	public Vector3 scaleFactor { get; set; }
	public float idleSwimAngleRange = 50.0f; // Change the movement from the center of the spot

	/// <summary>
	/// Each property is paired with its JSON key and a setter lambda passed to TrySet, so the key
	/// strings must match exactly. A JSON "id" overwrites the constructor's id. Numbers and the
	/// flag go through JsonHelper's Safe conversions. type and rarity are cast straight to string,
	/// which throws InvalidCastException if the lambda receives a non-string.
	/// </summary>
	public override void	FromJsonWithTemplate(Hashtable data, Hashtable template)
	{
		GetTranslations(template);
		TrySet (data, template, "id", obj => this.id = JsonHelper.SafeInt(obj));
		TrySet (data, template, "type", obj => this.type = (string)obj);
		TrySet (data, template, "rarity", obj => this.rarity = (string)obj);
		TrySet (data, template, "reel_par_time", obj => this.reel_par_time = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "lose_interest_chance_attracted", obj => this.lose_interest_chance_attracted = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "lose_interest_chance_nibble", obj => this.lose_interest_chance_nibble = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "bite_chance", obj => this.bite_chance = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "min_speed", obj => this.min_speed = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "avg_speed", obj => this.avg_speed = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "max_speed", obj => this.max_speed = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "speed_decrease", obj => this.speed_decrease = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "speed_recover", obj => this.speed_recover = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "swim_angle_range", obj => this.swim_angle_range = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "strike_duration", obj => this.strike_duration = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "change_dir_time", obj => this.change_dir_time = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "sprint_chance", obj => this.sprint_chance = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "sprint_speed_modifier", obj => this.sprint_speed_modifier = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "tension_offset", obj => this.tension_offset = JsonHelper.SafeFloat(obj));
		TrySet (data, template, "predator", obj => this.predator = JsonHelper.SafeBool(obj));
	}
}
