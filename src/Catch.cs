/*
 * Reads a catch from a reply table in FromJson, then LinkObjectsById passes the lookup provider on
 * to the fish.
 */
using System;
using System.Collections;

/// <summary>
/// A landed fish and when it was caught.
/// </summary>
public class Catch : TFCGameObject
{
    public Fish fish { get; private set; }
    public DateTime caught_at { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        // Call FromJson first: until then fish is null.
        fish.LinkObjectsById(globalObjects);
    }

    public override void FromJson(Hashtable data)
    {
        fish = JsonHelper.FromJson<Fish>((Hashtable)data["fish"]);
        caught_at = JsonHelper.ToDateTime((string)data["caught_at"]);
    }
}
