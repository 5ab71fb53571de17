/*
 * Runs the in-game chat window. It waits for the shared Chat service to initialize, then joins a
 * language-specific global room, the player's club room if there is one, and a "catches" room, and
 * files each room's server id into one of three tab slots. Incoming chat events pass through
 * NewMessage and NewMessageInRoom, which filter and format them and cache up to twenty per room,
 * then either draw them in the shown tab or raise notification badges. Outgoing text and catch
 * reports are queued and sent from Update, at most one per 0.3 seconds while connected.
 * SelectRoom(-1) opens a settings view that lists ignored players and stores the chosen global
 * language and per-room catch rarity thresholds in ConfigController. Disconnects and errors
 * trigger a delayed reconnect, and a message's context menu opens as a separate modal whose
 * closing is deferred by one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ChatController : MonoBehaviour, IModalWindow
{
  /// <summary>
  /// Per-room cap on cached messages; when a room's list grows past this, its oldest entry is
  /// dropped, along with its oldest drawn item if that room is shown.
  /// </summary>
  private static readonly int MESSAGE_CACHE_SIZE = 20;

  /// <summary>
  /// Keys are the global room names passed to JoinRoom and saved in settings; values are the labels
  /// in the language popup. OnSelectChatLanguage maps a label back to its key by position, which
  /// works because Keys and Values of the same Dictionary enumerate in the same order.
  /// </summary>
  private static Dictionary<string, string> CHAT_LANGUAGES = new Dictionary<string, string>{
    {"global_bg", "Bălgarski"},
    {"global_da", "Dansk"},
    {"global_de", "Deutsch"},
    {"global_el", "Elliniká"},
    {"global_en", "English"},
    {"global_es", "Español"},
    {"global_fr", "Français"},
    {"global_id", "Indonesian"},
    {"global_it", "Italiano"},
    {"global_hu", "Magyar"},
    {"global_nl", "Nederlands"},
    {"global_pl", "Polski"},
    {"global_pt", "Português"},
    {"global_ro", "Română"},
    {"global_sr", "Srpski"},
    {"global_tr", "Türkçe"}
  };
  /// <summary>
  /// Each entry is a localization key, and its position is the rarity index compared against
  /// msg.rarity; choosing the last entry sets threshold 5, so catches of rarity 0 to 4 are hidden.
  /// </summary>
  private static List<string> CHAT_CATCHES = new List<string>{"common", "uncommon", "rare", "legendary", "epic", "chat_none"};

  [SerializeField]
  private UIScrollView dragPanelMessages;
  [SerializeField]
  private Transform inputArea;
  [SerializeField]
  private GameObject settings;
  [SerializeField]
  private Transform prefabIgnoredPlayer;
  [SerializeField]
  private UIVariableGrid ignoredPlayersContainer;
  [SerializeField]
  private UIScrollView ignoredPanel;
  [SerializeField]
  private GameObject ignoredPlayersInfo;
  [SerializeField]
  private Transform prefabChatMessage;
  [SerializeField]
  private UIVariableGrid messagesContainer;
  [SerializeField]
  private string spriteActiveTab;
  [SerializeField]
  private string spriteInactiveTab;
  [SerializeField]
  private Transform contextMenu;
  [SerializeField]
  private UIPopupList listChatLanguages;
  [SerializeField]
  private UIPopupList listCatchesGlobal;
  [SerializeField]
  private UIPopupList listCatchesClub;
  [SerializeField]
  private UIButton btnClose;
  [SerializeField]
  private ChatTicker ticker;

  private Chat chat;
  /// <summary>
  /// Number of leading catch entries that the global-room popup leaves out, and the lowest global
  /// threshold it can show; with 1, the first entry is absent from that popup.
  /// </summary>
  [SerializeField]
  private int minRarityForGlobalCatchMessage = 1;
  /// <summary>
  /// Server id of the room whose messages are drawn, or -1 while the settings view is shown or
  /// before any room is joined.
  /// </summary>
  private int currentRoomId;
  /// <summary>
  /// Server room ids indexed by ChatTabButton.Type (GLOBAL, CLUB, OPERATOR); 0 marks a slot with no
  /// joined room, which EnqueueMessage and SelectRoom treat as unavailable.
  /// </summary>
  private int[] rooms = new int[3];
  /// <summary>
  /// Minimum catch rarity index per tab slot, with the same indexing as rooms; a CATCH message
  /// below its room's value is dropped before it is cached.
  /// </summary>
  private int[] rarityThreshold = new int[3];
  /// <summary>
  /// Cached messages keyed by server room id; an entry exists only between HandleJoinedRoom and
  /// HandleLeftRoom for that room, and NewMessageInRoom ignores ids without one.
  /// </summary>
  private Dictionary<int, List<ChatMessage>> messages = new Dictionary<int, List<ChatMessage>>();
  private ChatTabButton[] chatTabButtons;
  private NotificationBadge badgeTotal;
  private bool windowOpen;
  /// <summary>
  /// Starts true, so OpenChat and CloseChat do nothing until RestoreChat runs.
  /// </summary>
  private bool windowHidden = true;
  private bool isTextActive;
  [SerializeField]
  private UISprite background;
  [SerializeField]
  private UISprite tabClub;
  [SerializeField]
  private UILabel tabClubLabel;

  private UIPanel panel;
  /// <summary>
  /// Row index given to each drawn message item; reset to 0 whenever SelectRoom rebuilds the list.
  /// </summary>
  private int messageIndex;
  private Queue<QueuedMessage> queue = new Queue<QueuedMessage>();
  private ChatMessage reportMessage;
  private bool _available;

  public bool IsOpen { get { return windowOpen; } }

  /// <summary>
  /// Setting it before the Chat service is initialized only stores the value; Initialize later
  /// calls RestoreChat if it is still true.
  /// </summary>
  public bool IsChatAvailable
  {
    get { return _available; }
    set
    {
      _available = value;

      if (Chat.IsInitialized)
      {
        if (value)
          RestoreChat();
        else
          HideChat();
      }
    }
  }

  /// <summary>
  /// Searches the scene on every call and returns null when no ChatController exists.
  /// </summary>
  public static ChatController GetInstance()
  {
    return FindObjectOfType(typeof(ChatController)) as ChatController;
  }

  /// <summary>
  /// Caches components, hooks the keyboard events that move the background's bottom edge, and
  /// starts Initialize, which finishes setup once Chat reports ready.
  /// </summary>
  void Start()
  {
    panel = GetComponent<UIPanel>();
    currentRoomId = -1;

    chatTabButtons = GetComponentsInChildren<ChatTabButton>();
    badgeTotal = GetComponent<NotificationBadge>();
    badgeTotal.SetBadgeNumber(0);

    if (contextMenu != null)
      contextMenu.gameObject.SetActive(false);

    // Keeps the background flush with the screen bottom until the keyboard opens.
    background.bottomAnchor.absolute = 0;

    MonoSingleton<Keyboard>.GetInstance().Opened += AdjustChatToKeyboard;
    MonoSingleton<Keyboard>.GetInstance().Closed += CloseKeyboard;
    cultureInfo = MonoSingleton<ConfigController>.GetInstance().cultureInfo;

    Chat.GetInstance();
    StartCoroutine(Initialize());
  }

  /// <summary>
  /// Rebuilds the popup labels; it must run after rarityThreshold is loaded, because the selected
  /// values are read from it.
  /// </summary>
  public void OnLocalized()
  {
    listChatLanguages.items = new List<string>(CHAT_LANGUAGES.Values);

    CHAT_CATCHES_LOCALIZED = new List<string>();
    CHAT_CATCHES_LOCALIZED_REDUCED = new List<string>();
    for (int i = 0; i < CHAT_CATCHES.Count; i++)
    {
      string label = Localization.Get(CHAT_CATCHES[i]);

      // Every entry except the last is wrapped in the "chat_catch_rarity" template; the last is
      // shown as its own translated text.
      if (i < CHAT_CATCHES.Count - 1)
        label = string.Format(Localization.Get("chat_catch_rarity"), label);

      CHAT_CATCHES_LOCALIZED.Add(label);
      // The reduced list holds the same label strings, so IndexOf against the full list in
      // OnSelectCatchesAll still yields the full-list rarity index.
      if (i >= minRarityForGlobalCatchMessage)
        CHAT_CATCHES_LOCALIZED_REDUCED.Add(label);
    }

    listCatchesGlobal.items = CHAT_CATCHES_LOCALIZED_REDUCED;
    listCatchesClub.items = CHAT_CATCHES_LOCALIZED;

    string value = MonoSingleton<ConfigController>.GetInstance().LoadString(ConfigController.SETTING_CHAT_GLOBAL_ROOM, Chat.GetGlobalRoom());
    if (value == null || !CHAT_LANGUAGES.ContainsKey(value))
      value = "global_en";

    listChatLanguages.value = CHAT_LANGUAGES[value];
    // Clamped so the selected label is one the reduced list contains; for example, a saved global
    // threshold of 0 with a minimum of 1 selects entry 1.
    listCatchesGlobal.value = CHAT_CATCHES_LOCALIZED[Mathf.Max(minRarityForGlobalCatchMessage, rarityThreshold[(int)ChatTabButton.Type.GLOBAL])];
    listCatchesClub.value = CHAT_CATCHES_LOCALIZED[rarityThreshold[(int)ChatTabButton.Type.CLUB]];
  }

  private float timer;

  /// <summary>
  /// The timer counts down only while connected, because of the short-circuit, so at most one
  /// queued message is sent per 0.3 seconds of connected time; it is reset even when the queue is
  /// empty.
  /// </summary>
  public void Update()
  {
    if (chat != null && chat.IsConnected
        && (timer -= Time.deltaTime) <= 0)
    {
      if (queue.Count > 0)
      {
        SendMessage(queue.Dequeue());
      }

      timer = 0.3f;
    }
  }
  /// <summary>
  /// Captures the room id when the message is queued, so switching tabs before it is sent does not
  /// redirect it.
  /// </summary>
  public void EnqueueMessage(string text)
  {
    queue.Enqueue(new QueuedMessage { roomId = currentRoomId, text = text });
  }

  /// <summary>
  /// index is a tab slot; the text is dropped without notice if that slot holds no joined room.
  /// </summary>
  public void EnqueueMessage(int index, string text)
  {
    if (rooms[index] > 0)
    {
      queue.Enqueue(new QueuedMessage { roomId = rooms[index], text = text });
    }
  }

  /// <summary>
  /// Queues a catch report with no text; the fish type's rarity string is converted to the index
  /// scale the thresholds use.
  /// </summary>
  public void EnqueueCatchMessage(int index, Fish fish)
  {
    if (rooms[index] > 0)
    {
      queue.Enqueue(new QueuedMessage
      {
        roomId = rooms[index],
        rarity = FishType.GetRarityIndex(fish.fish_type.rarity),
        fishType = fish.fish_type.type,
        weight = fish.weight
      });
    }
  }

  /// <summary>
  /// Records whether the view was scrolled to the bottom before adding, places the new item below
  /// the current content, and then, if it was at the bottom, moves the container so the new item
  /// stays visible.
  /// </summary>
  private void AddChatMessageItem(ChatMessage msg, bool showInTicker = false)
  {
    if (ticker != null && showInTicker)
    {
      ticker.AddChatMessageItem(msg);
    }

    float height = messagesContainer.CalculateHeight();
    // Example: a clip height of 400 and a content height of 600 put the bottom position at y =
    // 200, so any y from 195 up counts as scrolled to the end.
    bool scrolledToEnd = messagesContainer.transform.localPosition.y >= -dragPanelMessages.panel.finalClipRegion.w + height - 5;

    Transform item = Instantiate(prefabChatMessage);
    ChatMessageItem listItem = item.GetComponent<ChatMessageItem>();
    listItem.Message = msg;
    listItem.SetIndex(messageIndex++);
    listItem.SetContainer(messagesContainer.transform);

    item.localScale = Vector3.one;
    item.localPosition = new Vector3(10, -height, 0);

    listItem.GetComponent<ResizeToBounds>().RecalculateBounds();

    height = messagesContainer.CalculateHeight();

    if (scrolledToEnd)
    {
      // Continuing the example, if the new item raises the height to 650, the container moves to y
      // = -400 + 650 + 6 = 256.
      messagesContainer.transform.localPosition = new Vector3(0, -dragPanelMessages.panel.finalClipRegion.w + height + 6, 0);
    }


    dragPanelMessages.UpdateScrollbars(true);
    dragPanelMessages.verticalScrollBar.value = 1;

    UIController.GetInstance().AddGameObjectToHoverListeners(item.gameObject);
    // A forced close dismisses any context menu opened over an older item.
    CloseContextMenu(true);
  }

  /// <summary>
  /// Removes the container's first child, matching the cache's RemoveAt(0) in NewMessageInRoom.
  /// Destroy takes effect at the end of the frame, so the item is detached first to keep Reposition
  /// from laying it out.
  /// </summary>
  private void RemoveFirstChatMessageItem()
  {
    Transform item = messagesContainer.transform.GetChild(0);
    item.parent = null;
    Destroy(item.gameObject);
    messagesContainer.Reposition();
  }

  /// <summary>
  /// Builds one row for the settings view's ignored list; the panel is reset and the grid
  /// repositioned after each addition.
  /// </summary>
  private void AddIgnoredPlayerItem(ChatMessage msg)
  {
    Transform item = Instantiate(prefabIgnoredPlayer);
    IgnoredPlayerListItem listItem = item.GetComponent<IgnoredPlayerListItem>();
    listItem.Message = msg;
    listItem.GetComponent<ResizeToBounds>().RecalculateBounds();
    listItem.SetContainer(ignoredPlayersContainer.transform);
    item.localScale = Vector3.one;
    item.localPosition = new Vector3(0, 0, 0);
    if (ignoredPanel != null)
    {
      ignoredPanel.ResetPosition();
    }
    ignoredPlayersContainer.Reposition();

    UIController.GetInstance().AddGameObjectToHoverListeners(item.gameObject);
  }

  /// <summary>
  /// Returns null when no tab slot holds roomId.
  /// </summary>
  private ChatTabButton GetTabForRoomId(int roomId)
  {
    int index = Array.IndexOf(rooms, roomId);
    if (index != -1)
      return chatTabButtons[index];

    return null;
  }

  /// <summary>
  /// Returns -1 when roomId is in no slot.
  /// </summary>
  private int GetRoomIndex(int roomId)
  {
    for (int i = 0; i < rooms.Length; i++)
    {
      if (rooms[i] == roomId)
        return i;
    }

    return -1;
  }

  /// <summary>
  /// Order matters here: language and room checks come first, then CATCH and MUTED messages get
  /// their display text, then caching and trimming, then drawing or badge counting.
  /// </summary>
  private void NewMessageInRoom(int roomId, ChatMessage msg)
  {
    if (msg == null)
    {
      Debug.LogWarning("msg can't be null");
      return;
    }

    // A message tagged with a language other than the client's is dropped; untagged messages pass.
    if (msg.language != null && msg.language != MonoSingleton<ConfigController>.GetInstance().language)
      return;

    if (!messages.ContainsKey(roomId))
    {
      Debug.LogWarning("Unknown room id: " + roomId);
      return;
    }

    DateTime now = DateTime.Now;

    if (msg.type == ChatMessage.Type.CATCH)
    {
      if (msg.fishType == null)
      {
        Debug.LogWarning("CATCH message without fishType");
        return;
      }

      // Example: with the club threshold at 2, a CATCH of rarity 1 is dropped and never cached.
      if (msg.rarity < rarityThreshold[GetRoomIndex(roomId)])
        return;

      // Builds a lower-case key of the form "fish_type.name.<type>-<rarity>".
      string fishType = "fish_type.name." + msg.fishType.ToLower() + "-" + FishType.GetRarity(msg.rarity).ToLower();
      msg.message = string.Format(Localization.Get("chat_caught_fish"),
              FishType.GetRarityTextColor(msg.rarity), Localization.Get(fishType), MonoSingleton<ConfigController>.GetInstance().GetLocalWeightG(msg.weight, true));
    }
    else if (msg.type == ChatMessage.Type.MUTED)
    {
      if (msg.treat_as_cheater)
      {
        msg.message = Localization.Get("chat_muted_forever");
      }
      else
      {
        TimeSpan diff = msg.muted_until.Subtract(now);
        string mode;

        // Less than 24 hours ahead, the standard "t" pattern shows only the time; otherwise "f"
        // shows the full date with a short time, both in the configured culture.
        if (diff.TotalHours < 24)
          mode = "t"; // time
        else
          mode = "f"; // date

        msg.message = string.Format(Localization.Get("chat_muted_until"), msg.muted_until.ToString(mode, cultureInfo));
      }
    }

    messages[roomId].Add(msg);

    // Trimming happens after adding, so the 21st message removes the first; the shown room's drawn
    // list loses its first item before the new one is appended below.
    if (messages[roomId].Count > MESSAGE_CACHE_SIZE)
    {
      if (currentRoomId == roomId)
      {
        RemoveFirstChatMessageItem();
      }
      messages[roomId].RemoveAt(0);
    }

    // DateTime.MinValue marks a message without a timestamp, and such a message counts as recent.
    bool recent = msg.timestamp == DateTime.MinValue || msg.age.TotalMinutes < 3; // avoid spamming for messages that are "too old"

    FishingClubInterface fci = FishingClubInterface.GetInstance();
    Player player = fci.player;
    if (player != null && msg.type == ChatMessage.Type.CATCH && msg.playerId == player.id) recent = false; // ignore our own catch messages
    // The shown room draws every message, recent or not, and also passes it to the ticker; badges
    // count only recent messages.
    if (currentRoomId == roomId)
    {
      AddChatMessageItem(msg, true);
    }
    else if (recent)
    {
      GetTabForRoomId(roomId).GetComponent<NotificationBadge>().IncreaseBadgeNumber();
    }

    if (!windowOpen && recent)
    {
      badgeTotal.IncreaseBadgeNumber();
	}
	// forceOpenChat opens the window whatever the message's age.
	if(windowOpen == false && msg.forceOpenChat)
	{
		OpenChat();
	}
  }

  private void NewMessage(ChatMessage msg)
  {
    if (msg.roomId != 0) // 0 means default
    {
      NewMessageInRoom(msg.roomId, msg); // explicit room
    }
    else
    {
      NewMessageInRoom(currentRoomId, msg); // default to current room
    }
  }

  /// <summary>
  /// Text and catch fields travel in one call; the fields a message does not use keep their
  /// defaults.
  /// </summary>
  private void SendMessage(QueuedMessage msg)
  {
    if (chat.IsConnected)
      chat.SendMessage(msg.roomId, msg.text, msg.fishType, msg.weight, msg.rarity);
  }

  /// <summary>
  /// Only sets windowOpen; while windowHidden is true the call does nothing, so neither
  /// forceOpenChat nor OnShow can reveal a hidden chat.
  /// </summary>
  public void OpenChat(bool grabFocus = false)
  {
    if (windowHidden)
      return;

    windowOpen = true;

    // pass keys to NGUI textfield
    if (grabFocus)
      UICamera.selectedObject = inputArea.gameObject;
  }

  public void CloseChat()
  {
    if (windowHidden)
      return;

    windowOpen = false;
    CloseContextMenu(true);
  }

  /// <summary>
  /// Leaves windowOpen unchanged, so RestoreChat can return the window to its open or closed state.
  /// </summary>
  public void HideChat()
  {
    windowHidden = true;
    CloseContextMenu(true);
    inputArea.GetComponent<MyChatInput>().HideKeyboard();
  }

  public void RestoreChat()
  {
    windowHidden = false;
    if (windowOpen)
      OpenChat();
    else
      CloseChat();
  }

  /// <summary>
  /// Also called directly at the end of Initialize. It re-enables Update and input after
  /// TryReconnect disabled them, then requests up to three rooms; their slots are filled later in
  /// HandleJoinedRoom.
  /// </summary>
  private void HandleChatConnected(object sender, EventArgs e)
  {
    enabled = true;
    inputArea.GetComponent<MyChatInput>().SetEnabled(true);

    // Falls back to "global_en" when nothing valid is saved, the same fallback OnLocalized uses.
    string value = MonoSingleton<ConfigController>.GetInstance().LoadString(ConfigController.SETTING_CHAT_GLOBAL_ROOM, Chat.GetGlobalRoom());
    if (value == null || !CHAT_LANGUAGES.ContainsKey(value))
      value = "global_en";

    listChatLanguages.value = CHAT_LANGUAGES[value];
    listCatchesGlobal.value = CHAT_CATCHES_LOCALIZED[Mathf.Max(minRarityForGlobalCatchMessage, rarityThreshold[(int)ChatTabButton.Type.GLOBAL])];
    listCatchesClub.value = CHAT_CATCHES_LOCALIZED[rarityThreshold[(int)ChatTabButton.Type.CLUB]];

    chat.JoinRoom(value);

    FishingClubInterface fci = FishingClubInterface.GetInstance();
    if (fci.player != null && fci.player.club != null)
    {
      chat.JoinRoom(Chat.GetClubRoom(fci.player.club));
    }

    chat.JoinRoom("catches");
  }

  /// <summary>
  /// Disabling the component stops Update, so queued messages wait until HandleChatConnected
  /// enables it again.
  /// </summary>
  private void TryReconnect()
  {
    enabled = false;
    inputArea.GetComponent<MyChatInput>().SetEnabled(false);
    StartCoroutine(ChatReconnect());
  }

  private void HandleChatDisconnected(object sender, EventArgs e)
  {
    TryReconnect();
  }

  private void HandleChatError(object sender, EventArgs e)
  {
    TryReconnect();
  }

  /// <summary>
  /// Waits five seconds before each reconnect attempt.
  /// </summary>
  private IEnumerator ChatReconnect()
  {
    yield return new WaitForSeconds(5);
    chat.Reconnect();
  }

  /// <summary>
  /// Polls once per frame until Chat is ready. Thresholds are loaded before OnLocalized reads them,
  /// and the JoinedRoom handler is attached before the direct HandleChatConnected call requests
  /// rooms.
  /// </summary>
  private IEnumerator Initialize()
  {
    while (!Chat.IsInitialized)
      yield return 0;

    chat = Chat.GetInstance();

    // fixed rooms
    rarityThreshold[(int)ChatTabButton.Type.OPERATOR] = 5;

    // rooms joined later
    rarityThreshold[(int)ChatTabButton.Type.GLOBAL] = MonoSingleton<ConfigController>.GetInstance().LoadInt(ConfigController.SETTING_CHAT_RARITY_THRESHOLD_GLOBAL, 1);
    rarityThreshold[(int)ChatTabButton.Type.CLUB] = MonoSingleton<ConfigController>.GetInstance().LoadInt(ConfigController.SETTING_CHAT_RARITY_THRESHOLD_CLUB, 1);

    OnLocalized();

    enabled = true;
    if (IsChatAvailable)
      RestoreChat();

    chat.Connected += HandleChatConnected;
    chat.Error += HandleChatError;
    chat.Disconnected += HandleChatDisconnected;
    chat.NewMessage += HandleNewChatMessage;
    chat.JoinedRoom += HandleJoinedRoom;
    chat.LeftRoom += HandleLeftRoom;

    HandleChatConnected(this, null);
  }

  /// <summary>
  /// index is a tab slot, or -1 for the settings view. The context menu is closed and messageIndex
  /// reset even when an empty slot makes the call return early. Otherwise both containers are
  /// cleared and rebuilt from the cache or from the ignored-players list.
  /// </summary>
  public void SelectRoom(int index)
  {
    messageIndex = 0;
    CloseContextMenu(true);

    if (index < -1 || index >= rooms.Length)
      return;

    if (index >= 0)
    {
      if (rooms[index] <= 0)
        return;

      currentRoomId = rooms[index];
      dragPanelMessages.gameObject.SetActive(true);
      dragPanelMessages.verticalScrollBar.gameObject.SetActive(true);
      // Typing is allowed only in slots before OPERATOR, so the catches room is read-only.
      inputArea.gameObject.SetActive(index < (int)ChatTabButton.Type.OPERATOR);
      settings.SetActive(false);
    }
    else
    {
      currentRoomId = -1;
      dragPanelMessages.gameObject.SetActive(false);
      dragPanelMessages.verticalScrollBar.gameObject.SetActive(false);
      inputArea.gameObject.SetActive(false);
      settings.SetActive(true);
    }

    for (int i = 0; i < chatTabButtons.Length; i++)
    {
      ChatTabButton b = chatTabButtons[i];
      UISprite s = b.GetComponent<UISprite>();
      // Tabs are matched by their roomIndex, not by their position among children, and the
      // selected tab's badge is cleared.
      if (index == chatTabButtons[i].roomIndex)
      {
        s.spriteName = spriteActiveTab;
        NotificationBadge badge = b.GetComponent<NotificationBadge>();
        if (badge != null)
        {
          badge.SetBadgeNumber(0);
        }
      }
      else
      {
        s.spriteName = spriteInactiveTab;
      }
    }

    // Children are collected first and then detached, because re-parenting while iterating the
    // transform would change the sequence being enumerated.
    List<GameObject> children = new List<GameObject>();
    foreach (Transform trans in messagesContainer.transform)
    {
      children.Add(trans.gameObject);
    }

    foreach (GameObject child in children)
    {
      child.transform.parent = null;
      Destroy(child);
    }

    messagesContainer.transform.localPosition = Vector3.zero;
    dragPanelMessages.ResetPosition();

    children = new List<GameObject>();
    foreach (Transform trans in ignoredPlayersContainer.transform)
    {
      children.Add(trans.gameObject);
    }

    foreach (GameObject child in children)
    {
      child.transform.parent = null;
      Destroy(child);
    }

    ignoredPlayersContainer.transform.localPosition = Vector3.zero;

    // show ignored users
    if (currentRoomId == -1 && chat != null && chat.IgnoredPlayers != null)
    {
      ignoredPlayersInfo.SetActive(chat.IgnoredPlayers.Count > 0);

      foreach (ChatMessage m in chat.IgnoredPlayers)
      {
        AddIgnoredPlayerItem(m);
      }
    }
    else
    {
      List<ChatMessage> messages = this.messages[currentRoomId];
      for (int i = 0; i < messages.Count; i++)
      {
        ChatMessage msg = messages[i];
        // Only the newest cached message goes to the ticker when a tab is rebuilt.
        AddChatMessageItem(msg, i == messages.Count - 1);
      }
      messagesContainer.Reposition();
      dragPanelMessages.ResetPosition();
      dragPanelMessages.verticalScrollBar.value = 1;
    }
  }

  /// <summary>
  /// The button at position 3 is always enabled, and the || short-circuit keeps rooms from being
  /// read for it; the others are enabled only when their slot holds a joined room.
  /// </summary>
  private void EnableTabs()
  {
    ChatTabButton[] buttons = GetComponentsInChildren<ChatTabButton>();
    for (int i = 0; i < buttons.Length; i++)
    {
      // enable/disable some buttons visually
      buttons[i].SetEnabled(i == 3 || rooms[i] > 0);
    }
  }

  /// <summary>
  /// ea.Message.message carries the room name: names starting with "global_" go to GLOBAL,
  /// "catches" goes to OPERATOR, and any other name is taken as the club room. The cache for that
  /// id starts empty.
  /// </summary>
  private void HandleJoinedRoom(object sender, EventArgs e)
  {
    ChatEventArgs ea = (ChatEventArgs)e;
    string room = ea.Message.message;
    if (room.StartsWith("global_"))
    {
      rooms[(int)ChatTabButton.Type.GLOBAL] = ea.RoomId;
    }
    else if (room == "catches")
    {
      rooms[(int)ChatTabButton.Type.OPERATOR] = ea.RoomId;
    }
    else
    {
      rooms[(int)ChatTabButton.Type.CLUB] = ea.RoomId; // club
    }

    messages[ea.RoomId] = new List<ChatMessage>();

    // On the first join, currentRoomId is set before SelectRoom, so it is no longer -1 even when
    // SelectRoom(GLOBAL) returns early because GLOBAL isn't joined yet; if "catches" answers
    // first, that room becomes current.
    if (currentRoomId == -1)
    {
      currentRoomId = ea.RoomId;
      SelectRoom((int)ChatTabButton.Type.GLOBAL); // avoid displaying ignored users
    }
    else
    {
      // Later joins rebuild the current tab from its cache.
      SelectRoom(GetRoomIndex(currentRoomId));
    }

    EnableTabs();
  }

  /// <summary>
  /// Frees the slot; leaving the club room switches the view to the global tab before the club
  /// cache is removed.
  /// </summary>
  private void HandleLeftRoom(object sender, EventArgs e)
  {
    ChatEventArgs ea = (ChatEventArgs)e;

    int idx = Array.IndexOf(rooms, ea.RoomId);
    if (idx > -1)
      rooms[idx] = 0;
    if (idx == (int)ChatTabButton.Type.CLUB)
    {
      SelectRoom((int)ChatTabButton.Type.GLOBAL);
    }
    messages.Remove(ea.RoomId);

    EnableTabs();
  }

  private void HandleNewChatMessage(object sender, EventArgs e)
  {
    NewMessage(((ChatEventArgs)e).Message);
  }

  /// <summary>
  /// Ignored while a menu is already open and for messages with playerId 0. The chat's own
  /// ModalController is deactivated while the menu modal is on top, and CloseContextMenu activates
  /// it again.
  /// </summary>
  public void OpenContextMenu(ChatMessageItem item)
  {
    if (contextMenuItem != null)
      return;

    if (item.Message.playerId == 0)
      return;

    AudioController.GetInstance().PlayCachedSound("CommonSoundBundle/button.wav");

    contextMenuItem = item;

    GetComponent<ModalController>().Deactivate();
    UIController.GetInstance().ShowModal("CHAT_CONTEXT_MENU", new int[0]);
    contextMenu = UIController.GetInstance().GetCurrentModalView().transform;

    ChatContextMenu menu = contextMenu.gameObject.GetComponent<ChatContextMenu>();
    menu.cc = this;
    menu.message = item.Message;

    FishingClubInterface fci = FishingClubInterface.GetInstance();

    ChatContextMenuItem[] children = contextMenu.GetComponentsInChildren<ChatContextMenuItem>();
    foreach (ChatContextMenuItem child in children)
    {
      child.message = item.Message;
      // Items flagged disableForOwnPlayer are off for the player's own messages; the checks below
      // can only switch items off, except Cancel, which always ends up on.
      bool enabled = !child.disableForOwnPlayer || item.Message.playerId != fci.player.id;

      if (child.handler == "IgnoreSelectedPlayer" && chat.IsIgnored(item.Message.playerId))
      {
        enabled = false;
      }

      if (child.handler == "ReportSelectedPlayer" && item.Message.type == ChatMessage.Type.CATCH) // can't report catches
      {
        enabled = false;
      }
      else if (child.handler == "Cancel")
      {
        enabled = true;
      }

      child.SetEnabled(enabled);
    }
  }

  /// <summary>
  /// Reactivates the chat's ModalController on every call, even when item doesn't match and nothing
  /// is closed.
  /// </summary>
  public void CloseContextMenu(bool force, ChatMessageItem item = null)
  {
    if (force || item == contextMenuItem)
    {
      StartCoroutine(CloseContextMenuNextFrame());
    }

    GetComponent<ModalController>().Activate();
  }

  /// <summary>
  /// contextMenuItem is cleared only after the one-frame wait, so OpenContextMenu stays blocked
  /// until the menu is gone.
  /// </summary>
  private IEnumerator CloseContextMenuNextFrame()
  {
    // let collider update
    yield return 0;

    ModalController mc = UIController.GetInstance().GetCurrentModalView();
    // Hides the top modal only if it is still the context menu, so a modal opened meanwhile, such
    // as the profile or a message box, stays; the menu under it is made inactive, which closes it
    // together with that modal.
    if (mc != null && mc.name.StartsWith("CHAT_CONTEXT_MENU("))
    {
      UIController.GetInstance().HideModal();
    }
    else if (contextMenu != null)
    {
      contextMenu.gameObject.SetActive(false);
    }

    contextMenuItem = null;
  }

  /// <summary>
  /// The entry returned by SetPlayerIgnored becomes a new row in the ignored list right away; then
  /// a confirmation box is shown and the menu closed.
  /// </summary>
  public void IgnoreSelectedPlayer(ChatMessage message)
  {
    if (message != null)
    {
      AddIgnoredPlayerItem(chat.SetPlayerIgnored(message.playerId, message, true));
      UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, string.Format(Localization.Get("chat_ignore_confirm"), message.playerName), new int[1] { 0 }, new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN }, new string[1] { Localization.Get("continue_UC") }, null);
      CloseContextMenu(true);
    }
  }

  /// <summary>
  /// Removes only the first row with that player id; break stops the loop right after the row is
  /// detached.
  /// </summary>
  public void UnignorePlayer(int id)
  {
    chat.SetPlayerIgnored(id, null, false);

    foreach (Transform child in ignoredPlayersContainer.transform)
    {
      if (child.GetComponent<IgnoredPlayerListItem>().Message.playerId == id)
      {
        child.parent = null;
        Destroy(child.gameObject);
        break;
      }
    }
  }

  /// <summary>
  /// The message is kept in reportMessage until the box is answered; its first button carries id
  /// -666 and the second id 0, and OnMessageBoxClick acts only on -666.
  /// </summary>
  public void ReportSelectedPlayer(ChatMessage message)
  {
    CloseContextMenu(true);

    reportMessage = message;
    UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.CONFIRMATION, string.Format(Localization.Get("confirmReportChatMessage"), message.playerName), new int[2] { -666, 0 }, new MessageBoxController.ButtonType[2] { MessageBoxController.ButtonType.GREEN, MessageBoxController.ButtonType.RED }, new string[2] { Localization.Get("report_UC"), Localization.Get("no_UC") }, base.gameObject);
  }

  /// <summary>
  /// Sends the stored message's player id and text with the report.
  /// </summary>
  private void OnMessageBoxClick(int id)
  {
    if (id == -666)
    {
      chat.ReportPlayer(reportMessage.playerId, reportMessage.message);
    }
  }

  public void ShowSelectedPlayerProfile(ChatMessage message)
  {
    if (message != null)
    {
      UIController.GetInstance().ShowModal("PROFILE", new int[] { message.playerId });
      CloseContextMenu(true);
    }
  }

  /// <summary>
  /// Once chat exists, the choice is saved. The room is switched now only if a global room is
  /// joined; otherwise HandleChatConnected uses the saved value on the next connect. The new room
  /// fills the GLOBAL slot through HandleJoinedRoom.
  /// </summary>
  public void OnSelectChatLanguage()
  {
    var selectedLanguage = listChatLanguages.value;

    if (chat == null)
      return;

    int languageIndex = new List<string>(CHAT_LANGUAGES.Values).IndexOf(selectedLanguage);
    string newLanguage = new List<string>(CHAT_LANGUAGES.Keys)[languageIndex];
    MonoSingleton<ConfigController>.GetInstance().SaveString(ConfigController.SETTING_CHAT_GLOBAL_ROOM, newLanguage);

    if (rooms[(int)ChatTabButton.Type.GLOBAL] > 0)
    {
      chat.LeaveRoom(rooms[(int)ChatTabButton.Type.GLOBAL]);
      chat.JoinRoom(newLanguage);
    }
  }

  /// <summary>
  /// Looks the label up in the full list, so the stored index matches NewMessageInRoom's rarity
  /// scale even though the global popup shows the reduced list; an unchanged value skips the save.
  /// </summary>
  public void OnSelectCatchesAll()
  {
    var index = CHAT_CATCHES_LOCALIZED.IndexOf(listCatchesGlobal.value);

    if (index == -1)
      return;
    if (index == rarityThreshold[(int)ChatTabButton.Type.GLOBAL])
      return;

    rarityThreshold[(int)ChatTabButton.Type.GLOBAL] = index;
    MonoSingleton<ConfigController>.GetInstance().SaveInt(ConfigController.SETTING_CHAT_RARITY_THRESHOLD_GLOBAL, index);
  }

  /// <summary>
  /// Works like OnSelectCatchesAll for the club slot, whose popup shows the full list.
  /// </summary>
  public void OnSelectCatchesClub()
  {
    var index = CHAT_CATCHES_LOCALIZED.IndexOf(listCatchesClub.value);

    if (index == -1)
      return;
    if (index == rarityThreshold[(int)ChatTabButton.Type.CLUB])
      return;

    rarityThreshold[(int)ChatTabButton.Type.CLUB] = index;
    MonoSingleton<ConfigController>.GetInstance().SaveInt(ConfigController.SETTING_CHAT_RARITY_THRESHOLD_CLUB, index);
  }

  /// <summary>
  /// Includes inactive children, so colliders on hidden parts are switched as well.
  /// </summary>
  public void EnableUI(bool b = true)
  {
    foreach (BoxCollider c in GetComponentsInChildren<BoxCollider>(true))
    {
      c.enabled = b;
    }
  }

  /// <summary>
  /// Also makes the panel visible again after OnClickClose set its alpha to 0.
  /// </summary>
  public void OnShow(int[] param)
  {
    OpenChat();

    panel.alpha = 1.0f;
    isTextActive = true;
    btnClose.isEnabled = false;
    btnClose.isEnabled = true;
  }

  public void OnHide()
  {
    CloseChat();
  }

  public void SetData(TFCGameObject data)
  {
  }

  public bool HasSign()
  {
    return false;
  }

  public void OnClickClose()
  {
    // The chat is on the window stack only when opened through ShowModal("CHAT"); otherwise the
    // window on top is another one, which stays open.
    if (UIController.GetInstance().GetCurrentModalView() == GetComponent<ModalController>())
      UIController.GetInstance().HideModal();
    // Alpha 0 hides the chat visually whether or not a modal was hidden.
    panel.alpha = 0.0f;
  }

  void AdjustChatToKeyboard(Rect rect)
  {
    // The cast applies to rect.height only, so the rest is integer math; for example, a 300-pixel
    // keyboard on a 2272-pixel screen gives 300 * 2 * 1136 / 2272 = 300.
    background.bottomAnchor.absolute = (int)rect.height * 2 * 1136 / Screen.height;
  }

  void CloseKeyboard()
  {
    background.bottomAnchor.absolute = 0;
  }

  private List<string> CHAT_CATCHES_LOCALIZED;
  private List<string> CHAT_CATCHES_LOCALIZED_REDUCED;

  private CultureInfo cultureInfo;
  private ChatMessageItem contextMenuItem;
  /// <summary>
  /// True only between a pause that disposed a live connection and the next resume.
  /// </summary>
  private bool disconnectInBackground;

  void OnApplicationPause(bool paused)
  {
    if (chat == null)
      return;

    // The connection is closed only if it was open; only the resume after that reconnects.
    if (paused && chat.IsConnected)
    {
      chat.Dispose();
      disconnectInBackground = true;
    }
    else if (!paused && disconnectInBackground)
    {
      disconnectInBackground = false;
      chat.Reconnect();
    }
  }

  /// <summary>
  /// One pending send: text messages leave the fish fields at their defaults, and catch messages
  /// leave text null.
  /// </summary>
  private class QueuedMessage
  {
    public int roomId;
    public string text;
    public string fishType;
    public int weight;
    public int rarity;
  }
}
