using System.Collections;
using UnityEngine;

/// <summary>
/// The wear state of an item. `type` selects the meaningful fields: durability (rods and lines,
/// 1 is new), uses (hooks, baits, kits) or duration (time-limited gadgets, counting once active).
/// </summary>
public class Condition : TFCGameObject
{
    public enum Type
    {
        INVALID,
        DURABILITY,
        USES,
        DURATION
    }

    /// <summary>
    /// Below this durability an item can't be used, and a worn rod or line breaks.
    /// </summary>
    public const float MIN_DURABILITY_TO_USE = 0.05f;

    public Type type { get; private set; }
    public float durability_left { get; set; }
    public float durability_modifier { get; private set; }
    public int uses { get; private set; }
    public int uses_left { get; private set; }
    public DHMS duration { get; private set; }
    /// <summary>
    /// The time left as the server last sent it, running down from then while the item is active.
    /// </summary>
    public DHMS duration_left
    {
        get { return active ? _duration_left.Less(Time.time - receivedAt) : _duration_left; }
    }
    DHMS _duration_left;
    float receivedAt;
    public bool active { get; private set; }

    /// <summary>
    /// An item without a known condition type is always usable.
    /// </summary>
    public bool CanUse()
    {
        switch (type)
        {
            case Type.DURABILITY:
                return durability_left >= MIN_DURABILITY_TO_USE;
            case Type.USES:
                return uses_left > 0;
            case Type.DURATION:
                return !active || duration_left.totalTimeSeconds > 0;
            default:
                return true;
        }
    }

    /// <summary>
    /// Uses one use, or starts the time of a duration item. Durability is lost through Wear.
    /// </summary>
    public void Use()
    {
        if (type == Type.USES)
        {
            uses_left--;
        }
        else if (type == Type.DURATION)
        {
            active = true;
        }
    }

    public void Wear(float wear)
    {
        durability_left = Mathf.Max(0f, durability_left - wear);
    }

    public void Repair(float amount)
    {
        durability_left = Mathf.Min(1f, durability_left + amount);
    }

    /// <summary>
    /// The state reported to the server after use: the value that Use and Wear change.
    /// </summary>
    public Hashtable GetUsage()
    {
        Hashtable usage = new Hashtable();
        usage["type"] = type.ToString();
        switch (type)
        {
            case Type.DURABILITY:
                usage["durability_left"] = durability_left;
                break;
            case Type.USES:
                usage["uses_left"] = uses_left;
                break;
            case Type.DURATION:
                usage["active"] = active;
                break;
        }
        return usage;
    }

    public override string ToString()
    {
        return string.Format("[Condition: type={0}, durability_left={1}, uses_left={2}/{3}, duration_left={4}, active={5}]", type, durability_left, uses_left, uses, duration_left, active);
    }

    /// <summary>
    /// A missing or unknown type leaves INVALID and reads no other field.
    /// </summary>
    public override void FromJson(Hashtable data)
    {
        switch ((string)data["type"])
        {
            case "DURABILITY":
                type = Type.DURABILITY;
                durability_left = JsonHelper.SafeFloat(data, "durability_left");
                durability_modifier = JsonHelper.SafeFloat(data, "durability_modifier");
                break;
            case "USES":
                type = Type.USES;
                uses = (int)data["uses"];
                uses_left = (int)data["uses_left"];
                break;
            case "DURATION":
                type = Type.DURATION;
                duration = JsonHelper.FromJson<DHMS>((Hashtable)data["duration"]);
                _duration_left = JsonHelper.FromJson<DHMS>((Hashtable)data["duration_left"]);
                receivedAt = Time.time;
                active = (bool)data["active"];
                break;
        }
    }
}
