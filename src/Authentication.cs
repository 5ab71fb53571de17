using System;
using System.Collections;
using System.Globalization;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Signs the player in to the game server: with Facebook when a Facebook session exists, else
/// with the platform's game service (Game Center, Google Play), and on other platforms by
/// logging in with Facebook. Once signed in it loads the startup data: player, store offers,
/// client settings and map. Also links a Facebook profile to the current player.
/// </summary>
public class Authentication : MonoSingleton<Authentication>
{
    static readonly string[] READ_PERMISSIONS = { "public_profile", "email", "user_friends" };

    FishingClubInterface _interface;

    /// <summary>
    /// The device's language as a "xx-YY" locale.
    /// </summary>
    public static string GetLocale()
    {
        switch (Application.systemLanguage)
        {
        case SystemLanguage.German: return "de-DE";
        case SystemLanguage.French: return "fr-FR";
        case SystemLanguage.Spanish: return "es-ES";
        case SystemLanguage.Italian: return "it-IT";
        default: return "en-US";
        }
    }

    /// <summary>
    /// Signs in and loads the startup data, then calls back. When the player declines the
    /// Facebook login, the callback comes without a sign-in.
    /// </summary>
    public void Initialize(Action callback)
    {
        _interface = FishingClubInterface.GetInstance();
        if (FB.IsInitialized)
            SignIn(callback);
        else
            FB.Init(() => SignIn(callback));
    }

    public bool IsFacebookLoggedIn()
    {
        return FB.IsInitialized && FB.IsLoggedIn;
    }

    void SignIn(Action callback)
    {
        Action startup = () => LoadStartupData(callback);
        if (IsFacebookLoggedIn())
        {
            _interface.FacebookAuth(AccessToken.CurrentAccessToken.TokenString, GetCurrencyCode(), startup);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _interface.GameCenterAuth(GetPlatformInfo(), startup);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            _interface.GooglePlayAuth(GetPlatformInfo(), startup);
        }
        else
        {
            FB.LogInWithReadPermissions(READ_PERMISSIONS, (ILoginResult result) => {
                if (result.Error == null && !result.Cancelled)
                    _interface.FacebookAuth(result.AccessToken.TokenString, GetCurrencyCode(), startup);
                else
                    callback();
            });
        }
    }

    /// <summary>
    /// The offers set up the store, the client settings the ConfigController, and the map the
    /// locations and spots that the menu enters.
    /// </summary>
    void LoadStartupData(Action callback)
    {
        _interface.Startup((Player player, Offer[] offers) => {
            Store.GetInstance().InitializeWithOffers(offers);
            ConfigController cc = ConfigController.GetInstance();
            cc.LoadConfig(_interface.client_settings);
            cc.LoadSettings();
            _interface.Map((Continent[] continents) => callback());
        });
    }

    /// <summary>
    /// Links the current player to a Facebook login. The callback gets whether the link was
    /// made, whether the player must choose because the Facebook login already belongs to
    /// another player, and both players.
    /// </summary>
    public void AdditionalFacebookAuth(Action<bool, bool, Player, Player> callback)
    {
        FB.LogInWithReadPermissions(READ_PERMISSIONS, (ILoginResult result) => {
            if (result.Error != null || result.Cancelled)
            {
                callback(false, false, null, null);
                return;
            }
            _interface.FacebookAdditionalAuth(result.AccessToken.TokenString, 0, (bool success, Player currentPlayer, Player existingPlayer) => {
                callback(success, !success && existingPlayer != null, currentPlayer, existingPlayer);
            });
        });
    }

    /// <summary>
    /// Settles the choice between the two players: the chosen one goes on with the Facebook login.
    /// </summary>
    public void AdditionalFacebookAuthChoosePlayer(int chosenPlayerId, Action callback)
    {
        _interface.FacebookAdditionalAuth(AccessToken.CurrentAccessToken.TokenString, chosenPlayerId, (bool success, Player currentPlayer, Player existingPlayer) => {
            callback();
        });
    }

    /// <summary>
    /// The currency of the locale's country, such as "EUR" for "de-DE".
    /// </summary>
    static string GetCurrencyCode()
    {
        return new RegionInfo(GetLocale().Split('-')[1]).ISOCurrencySymbol;
    }

    /// <summary>
    /// What the platform's game service sign-in sends: this device's id and the locale.
    /// </summary>
    static Hashtable GetPlatformInfo()
    {
        if (!PlayerPrefs.HasKey("DEVICE_ID"))
            PlayerPrefs.SetString("DEVICE_ID", Guid.NewGuid().ToString("N"));
        Hashtable info = new Hashtable();
        info["device_id"] = PlayerPrefs.GetString("DEVICE_ID");
        info["locale"] = GetLocale();
        return info;
    }
}
