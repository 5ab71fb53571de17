/*
 * Holds one advertisement parsed from a JSON hashtable: a validity window, an image URL, button
 * text and a client parameter string. FromJson fills every property and converts both date strings
 * through JsonHelper.ToDateTime.
 */
using System;
using System.Collections;
using TheFishingClub.Analytics;

public class AdInfo : TFCGameObject {

    public DateTime valid_from { get; private set; }

    public DateTime valid_until { get; private set; }

    public string image_url { get; private set; }

	public string button_text { get; private set; }

    public string client_params { get; private set; }

    public AdInfo() {  }

    public override void FromJson(Hashtable data)
    {
        valid_from = JsonHelper.ToDateTime((string)data["valid_from"]);
        valid_until = JsonHelper.ToDateTime((string)data["valid_until"]);

        image_url = (string)data["image_url"];
        button_text = (string)data["button_text"];

        client_params = (string)data["client_params"];
    }

}
