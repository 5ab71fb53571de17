using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ChatService;

/// <summary>
/// The signed-in player's connection to the chat server. Requests go out at once; the server's
/// answers are read in Update and raised as events, so handlers run on the main thread. Chat opens
/// its first connection once the game server client has a player and the player's settings are loaded.
/// </summary>
public class Chat : MonoBehaviour
{
	private static Chat _instance;

	/// <summary>
	/// True once the chat has opened its connection for the signed-in player.
	/// </summary>
	public static bool IsInitialized { get { return _instance != null && _instance.connection != null; } }

	public event EventHandler Connected;
	public event EventHandler Error;
	public event EventHandler Disconnected;
	public event EventHandler NewMessage;
	public event EventHandler JoinedRoom;
	public event EventHandler LeftRoom;

	private ChatConnection connection;
	/// <summary>
	/// Kept by the server and sent again on every connect; each entry names the ignored player.
	/// </summary>
	public List<ChatMessage> IgnoredPlayers { get; private set; }
	private Dictionary<int, int> onlineStatus = new Dictionary<int, int>();

	public bool IsConnected { get { return connection != null && connection.IsOpen; } }

	public static Chat GetInstance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("Chat");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<Chat>();
			_instance.IgnoredPlayers = new List<ChatMessage>();
		}
		return _instance;
	}

	/// <summary>
	/// The language room of the game's language, e.g. "global_de".
	/// </summary>
	public static string GetGlobalRoom()
	{
		return "global_" + MonoSingleton<ConfigController>.GetInstance().language;
	}

	public static string GetClubRoom(Club club)
	{
		return "club_" + club.id;
	}

	void Update()
	{
		// Until a player is signed in with the settings loaded (or after Reconnect without one) there is nothing to open.
		if (connection == null)
		{
			Open();
			return;
		}

		string json;
		while (connection != null && connection.Receive(out json))
		{
			Dispatch(JsonHelper.FromJson<ChatMessage>((Hashtable)JSON.JsonDecode(json)));
		}
	}

	private void Open()
	{
		Player player = FishingClubInterface.GetInstance().player;
		if (player == null || !MonoSingleton<ConfigController>.GetInstance().isConfigLoaded)
			return;

		string name = string.IsNullOrEmpty(player.nick_name) ? player.name : player.nick_name;
		connection = ChatServer.GetInstance().Connect(player.id, name, player.social_id, MonoSingleton<ConfigController>.GetInstance().language);
		IgnoredPlayers = new List<ChatMessage>();
		onlineStatus.Clear();
	}

	private void Dispatch(ChatMessage msg)
	{
		switch (msg.type)
		{
		case ChatMessage.Type.CONNECTED:
			Raise(Connected, msg);
			break;
		case ChatMessage.Type.DISCONNECTED:
			Raise(Disconnected, msg);
			break;
		case ChatMessage.Type.ERROR:
			Debug.LogWarning("Chat error: " + msg.message);
			Raise(Error, msg);
			break;
		case ChatMessage.Type.JOINED:
			Raise(JoinedRoom, msg);
			break;
		case ChatMessage.Type.LEFT:
			Raise(LeftRoom, msg);
			break;
		case ChatMessage.Type.PRESENCE:
			onlineStatus[msg.playerId] = msg.status;
			break;
		case ChatMessage.Type.IGNORED:
			IgnoredPlayers.Add(msg);
			break;
		default:
			Raise(NewMessage, msg);
			break;
		}
	}

	private void Raise(EventHandler handler, ChatMessage msg)
	{
		if (handler != null)
			handler(this, new ChatEventArgs(msg));
	}

	public void JoinRoom(string room)
	{
		connection.Join(room);
	}

	public void LeaveRoom(int roomId)
	{
		connection.Leave(roomId);
	}

	/// <summary>
	/// Sends a text, or a catch when fishType is given (then text is null).
	/// </summary>
	public void SendMessage(int roomId, string text, string fishType, int weight, int rarity)
	{
		connection.Send(roomId, text, fishType, weight, rarity);
	}

	public bool IsIgnored(int playerId)
	{
		return IgnoredPlayers.Exists(m => m.playerId == playerId);
	}

	/// <summary>
	/// Ignoring keeps msg as the ignored player's entry and returns it; unignoring returns the
	/// removed entry, or null when the player wasn't ignored.
	/// </summary>
	public ChatMessage SetPlayerIgnored(int playerId, ChatMessage msg, bool ignored)
	{
		ChatMessage entry = IgnoredPlayers.Find(m => m.playerId == playerId);
		if (ignored)
		{
			connection.SetIgnored(playerId, msg.playerName, msg.playerSocialId, true);
			if (entry == null)
				IgnoredPlayers.Add(msg);
			return msg;
		}

		connection.SetIgnored(playerId, null, null, false);
		IgnoredPlayers.Remove(entry);
		return entry;
	}

	public void ReportPlayer(int playerId, string message)
	{
		connection.Report(playerId, message);
	}

	/// <summary>
	/// Tells the server where the player fishes, which shows in the player's online status.
	/// </summary>
	public void EnterSpot(int spotId, int locationId)
	{
		connection.EnterSpot(spotId, locationId);
	}

	/// <summary>
	/// 0 offline (or unknown: no shared room), 1 online, 2 fishing at a spot.
	/// </summary>
	public int GetOnlineStatus(int playerId)
	{
		int status;
		return onlineStatus.TryGetValue(playerId, out status) ? status : 0;
	}

	/// <summary>
	/// Closes the connection; answers not read yet are dropped and no Disconnected is raised.
	/// </summary>
	public void Dispose()
	{
		connection.Close();
	}

	/// <summary>
	/// Closes the connection and opens a new one; Connected follows, and the rooms must be joined
	/// again.
	/// </summary>
	public void Reconnect()
	{
		if (connection != null)
			connection.Close();
		connection = null;
		Open();
	}
}
