/*
 * Parses an initial condition whose "type" string decides which single value is read: a durability
 * modifier, a use count or a duration. Fields that do not belong to the parsed type keep their
 * defaults.
 */
using System;
using System.Collections;

public class InitialCondition : TFCGameObject
{
    public enum Type
    {
        NONE,
        DURABILITY,
        USES,
        DURATION
    }

    public InitialCondition()
    {

    }

    public Type type { get; private set; }
    public float durability_modifier { get; private set; }
    public int uses { get; private set; }
    public DHMS duration { get; private set; }

    public override string ToString()
    {
        return string.Format("[InitialCondition: type={0}, durability_modifier={1}, uses={2}, duration={3}]", new object[]
        {
            type,
            durability_modifier,
            uses,
            duration
        });
    }

    public override void FromJson(Hashtable data)
    {

        string typeJson = (string)data["type"];

        if ((typeJson != null))
        {
            // An unknown type string hits default and returns with nothing set, so on a new
            // instance type stays NONE.
            switch (typeJson)
            {
                case "NONE":
                    {
                        type = Type.NONE;
                        return;
                    }
                case "DURABILITY":
                    {
                        type = Type.DURABILITY;
                        // Read through JsonHelper.SafeFloat rather than unboxed directly the way
                        // uses is below.
                        durability_modifier = JsonHelper.SafeFloat(data, "durability_modifier");
                        return;
                    }
                case "USES":
                    {
                        type = Type.USES;
                        uses = (int)data["uses"];
                        return;
                    }
                case "DURATION":
                    {
                        // DURATION leaves the switch instead of returning, which makes it the only
                        // path to the two assignments after the switch.
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
            type = Type.DURATION;
            duration = JsonHelper.FromJson<DHMS>((Hashtable)data["duration"]);
        }
    }
}
