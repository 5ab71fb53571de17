/*
 * Shows the list of club-membership messages inside a modal and lets the player answer invitations
 * and join requests. Refresh clears the list, stores the owning ModalController and flags a load.
 * The next Update then requests memberships from FishingClubInterface once, with the modal
 * disabled behind a loading animation, and the callback rebuilds the grid. Each row is a
 * MessageItem registered with the modal as a sub-controller; its answer comes back to
 * OnMessageItemProcessed, which sends the matching server call and rebuilds the grid from the
 * returned list. Refresh must be called first, because Update and every rebuild use the stored
 * modal.
 */
using UnityEngine;

public class MessagesView : MonoBehaviour
{
    public UIGrid grid;
    public UIPanel gridPanel;
    public GameObject messageItem;
    public BackgroundLabel messageCount;
    public ColorButton btnInviteFriends;
    public GameObject noMessages;

    ModalController mc;
    FishingClubInterface _interface;
    /// <summary>
    /// Set by Refresh and never cleared; once isLoading is set, Update sends no second request
    /// until the next Refresh resets it.
    /// </summary>
    bool needsLoading;
    bool isLoading;

	void Awake()
	{
        _interface = FishingClubInterface.GetInstance();
	}

	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
        if (needsLoading && !isLoading)
        {
            isLoading = true;
            // Disables the whole modal and shows the loading animation until the memberships
            // arrive.
            mc.Deactivate(true);

            _interface.GetClubMemberships((messages) =>
                {
                    ClearGrid();
                    FillList(messages);

                    mc.Activate();
                });
        }
	}

    void FillList(ClubMembership[] messages)
    {
        if (messages.Length > 0)
        {
            // The % placeholder gets the total message count formatted with N0 in the configured
            // culture, so 1234 becomes 1,234 under an English culture, even when fewer rows are
            // created.
            messageCount.SetText(Localization.Get("newMessageCount").Replace("%", messages.Length.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo)));

            int iCount = 0;
            int width = grid.GetComponent<UIWidget>().width;

            foreach (ClubMembership cm in messages)
            {
                GameObject go = Instantiate(messageItem);

                // Assigning transform.parent keeps world scale, which would change localScale
                // under a scaled grid; saving and restoring it keeps the prefab's own scale.
                Vector3 scale = go.transform.localScale;
                go.transform.parent = grid.transform;
                go.transform.localScale = scale;
                go.transform.localPosition = Vector3.zero;
                go.GetComponent<UIWidget>().width = width;

                MessageItem mi = go.GetComponent<MessageItem>();
                mi.SetData(cm);
                mi.listener = OnMessageItemProcessed;

                // Registering makes the modal treat the row as a sub-controller: the row's
                // colliders and buttons leave the modal's own lists, and the row is synced to the
                // modal's current state.
                mc.AddComponent(go);

                /* need to set the grid items' ClipPanel to the panel of the gridPanel manually,
                 * because the grid items are virtually parented to gridPanel and thus need to be clipped
                 * to gridPanel's bounds */
                ClipRange[] crs = go.GetComponentsInChildren<ClipRange>();
                foreach (ClipRange cr in crs)
                {
                    cr.parentClipPanel = gridPanel.GetComponent<UIPanel>();
                }

                // The post-increment compares the count from before this row was added, so the
                // loop stops after the 101st row: rows 1 to 100 compare 0 to 99, and row 101
                // compares 100 and breaks.
                if (iCount++ == 100)
                    break;
            }

            // Lays out the new children and updates the scrollbars to the new content.
            grid.Reposition();
            gridPanel.GetComponent<UIScrollView>().UpdateScrollbars(true);

            // The invite-friends button appears only when the list is empty.
            btnInviteFriends.gameObject.SetActive(false);
        }
        else
        {
            noMessages.SetActive(true);
            messageCount.SetText(Localization.Get("newMessageCount").Replace("%", "0"));
            btnInviteFriends.gameObject.SetActive(true);
            btnInviteFriends.SetEnabled(true);
        }
    }

    void ClearGrid()
    {
        while (grid.transform.childCount > 0)
        {
            mc.RemoveComponent(grid.transform.GetChild(0).gameObject);
            // DestroyImmediate is required here: a deferred Destroy would leave the child in
            // place, so childCount would never drop and the loop would not end. Unregistering
            // first keeps the modal from toggling a destroyed row.
            DestroyImmediate(grid.transform.GetChild(0).gameObject);
        }        
    }

    public void Refresh(ModalController _mc)
    {
        ClearGrid();
        // Resets the vertical scrollbar value to 0 before the new list loads.
        gridPanel.GetComponent<UIScrollView>().verticalScrollBar.value = 0;
        noMessages.SetActive(false);
        messageCount.SetText(string.Empty);

        this.mc = _mc;

        needsLoading = true;
        isLoading = false;
    }

    /// <summary>
    /// Inviting friends needs a Facebook login; without one, an information box with a single OK
    /// button explains this.
    /// </summary>
    void OnColorButtonClick(ColorButton b)
    {
        if (Authentication.GetInstance().IsFacebookLoggedIn())
            MainMenu.InviteFriends(transform.parent.gameObject.GetComponent<ModalController>());
        else
            UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION,
                Localization.Get("onlyAvailableWithFacebook"), new int[1],
                new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN },
                new string[1] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Left);
    }

    /// <summary>
    /// Deactivates the modal and the row while the server call runs; each callback refills the grid
    /// from the memberships it returns and reactivates the modal. Only INVITED and REQUESTED
    /// statuses trigger a call, and these are the only rows that show answer buttons.
    /// </summary>
    void OnMessageItemProcessed(MessageItem mi, ClubMembership cm, bool accepted)
    {
        FishingClubInterface _interface = FishingClubInterface.GetInstance();

        mc.Deactivate(true);
        mi.Deactivate();

        if (accepted)
        {
            // Invitations are answered by club id, while join requests are answered by the
            // requesting player's id.
            if (cm.status == ClubMembership.Status.INVITED)
            {
                _interface.AcceptClubInvitation(cm.club.id,
                    (memberships) =>
                    {
                        ClearGrid();
                        FillList(memberships);
                        mc.Activate();
                        mi.Activate();
                    });
            }
            else if (cm.status == ClubMembership.Status.REQUESTED)
            {
                _interface.AcceptRequestToJoinClub(cm.player.id, 1,
                    (memberships, rankPageTable) =>
                    {
                        ClearGrid();
                        FillList(memberships);
                        mc.Activate();
                        mi.Activate();
                    });
            }
        }
        else
        {
            if (cm.status == ClubMembership.Status.INVITED)
            {
                _interface.RefuseClubInvitation(cm.club.id,
                    (memberships) =>
                    {
                        ClearGrid();
                        FillList(memberships);
                        mc.Activate();
                        mi.Activate();
                    });
            }
            else if (cm.status == ClubMembership.Status.REQUESTED)
            {
                _interface.RefuseRequestToJoinClub(cm.player.id,
                    (memberships) =>
                    {
                        ClearGrid();
                        FillList(memberships);
                        mc.Activate();
                        mi.Activate();
                    });
            }
        }
    }
}
