/*
 * Holds one news entry's id, name, image URL and publication time, with the time converted from
 * its JSON string by JsonHelper.ToDateTime.
 */
using System;
using System.Collections;

public class NewsPage : TFCGameObjectWithId
{
    public string       name {get; private set;}
	public string       image_url {get; private set;}
    public DateTime     published_on {get; private set;}

	public override void FromJson (Hashtable data)
	{
		this.id = (int)data["id"];
		this.name = (string)data["name"];
		this.image_url = (string)data["image_url"];
		this.published_on = JsonHelper.ToDateTime((string)data["published_on"]);
	}
}
