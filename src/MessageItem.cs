/*
 * Renders one club-membership message as a list row and sends the player's accept or decline
 * choice back through a callback. SetData turns a ClubMembership's status and direction
 * (is_for_club) into a header, localized text, an icon sprite and either a photo or a club icon.
 * It also decides whether the two answer buttons and the info button appear. As a modal
 * sub-controller, the owning modal switches it on and off through Activate and Deactivate, which
 * toggle its child colliders and buttons; Update then reapplies per-button enable flags each frame
 * so those flags survive reactivation. SetData must run before the first Update, because Update
 * reads the flag array that SetData creates.
 */
using System;
using System.Collections;
using UnityEngine;

public class MessageItem : MonoBehaviour, IModalSubController
{
    /// <summary>
    /// Used only to pick the icon sprite: SetData maps the membership status to one of these values
    /// and appends its name to the sprite prefix.
    /// </summary>
    public enum Type
    {
        REQUEST_ACCEPTED,
        REQUEST_DECLINED,
        REQUEST_PENDING,
        GOT_INVITATION
    };

    public UILabel header;
    public UILabel message;
    public UISprite icon;
    public UITexture photo;
    /// <summary>
    /// Answer buttons: index 0 accepts and index 1 declines in OnColorButtonClick; Update indexes
    /// this array by enableStates, so it needs at least two entries.
    /// </summary>
    public ColorButton[] buttons;
    public ColorButton btnInfo;
    public UISprite photo_back;
    public UISprite clubIcon;

    /// <summary>
    /// The membership last passed to SetData; it is handed back to the listener and supplies the
    /// ids for the info modal.
    /// </summary>
    ClubMembership membership;
    /// <summary>
    /// Child colliders and buttons captured once in Awake; SetState removes entries whose objects
    /// have been destroyed.
    /// </summary>
    ArrayList alColliders;
    ArrayList alButtons;
    Info info;
    /// <summary>
    /// Per-button enable flags for buttons[0] and buttons[1]; every SetData call rebuilds them as
    /// both true.
    /// </summary>
    bool[] enableStates;
    /// <summary>
    /// Mirrors the last Activate or Deactivate; Update ANDs it with enableStates so a deactivated
    /// row keeps its buttons disabled.
    /// </summary>
    bool isActive;
    
    /// <summary>
    /// Invoked with this row, its membership and true for accept or false for decline; it must be
    /// assigned before a button is clicked.
    /// </summary>
    public delOnMessageItemProcessed listener { get; set; }

    /// <summary>
    /// GetComponentsInChildren without the include-inactive flag finds components only on active
    /// objects, so buttons that are hidden at this point are not captured.
    /// </summary>
    void Awake()
    {
        alButtons = new ArrayList();
        alColliders = new ArrayList();

        BoxCollider[] bcs = GetComponentsInChildren<BoxCollider>();
        UIButton[] btns = GetComponentsInChildren<UIButton>();

        foreach (BoxCollider bc in bcs)
            alColliders.Add(bc);

        foreach (UIButton b in btns)
            alButtons.Add(b);

        isActive = true;
    }

    public void Activate()
    {
        SetState(true);
        isActive = true;
    }

    public void Deactivate()
    {
        SetState(false);
        isActive = false;
    }

    void Start()
    {
    }

    /// <summary>
    /// Runs every frame, so SetData's choice wins over SetState(true), which enables all buttons at
    /// once. Example: enableStates = {false, true} with isActive true leaves accept off and decline
    /// on.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < enableStates.Length; i++)
        {
            buttons[i].SetEnabled(enableStates[i] && isActive);
        }
    }

    /// <summary>
    /// Walks the lists with a manual index, so a destroyed entry, which compares equal to null
    /// under Unity's overloaded equality, can be removed in place without skipping the next one.
    /// ColorButtons go through their own SetEnabled; plain UIButtons go through isEnabled.
    /// </summary>
    void SetState(bool b)   
    {
        int i = 0;
        while (i < alButtons.Count)
        {
            UIButton button = (UIButton)alButtons[i];

            if (button != null)
            {
                ColorButton cb = button.GetComponent<ColorButton>();
                if (cb != null)
                {
                    cb.SetEnabled(b);
                }
                else
                {
                    button.isEnabled = b;
                }
                ++i;
            }
            else
                alButtons.RemoveAt(i);
        }

        i = 0;
        while (i < alColliders.Count)
        {
            BoxCollider bc = (BoxCollider)alColliders[i];

            if (bc != null)
            {
                bc.enabled = b;
                ++i;
            }
            else
                alColliders.RemoveAt(i);
        }
    }

    public void SetData(ClubMembership cm)
    {
        // Both answers start enabled; only the invitation branch below may turn off accept.
        enableStates = new bool[2] { true, true };

        // With NONE, the info button is hidden at the end unless a branch picks CLUB or PLAYER.
        info = Info.NONE;

        // Statuses not listed below, such as INVITED and the two cancelled states, keep
        // GOT_INVITATION.
        MessageItem.Type t = MessageItem.Type.GOT_INVITATION;
        if (cm.status == ClubMembership.Status.BANNED ||
            cm.status == ClubMembership.Status.REQUEST_REFUSED ||
            cm.status == ClubMembership.Status.INVITATION_REFUSED ||
            cm.status == ClubMembership.Status.LEFT)
            t = Type.REQUEST_DECLINED;
        else if (cm.status == ClubMembership.Status.REQUESTED)
            t = MessageItem.Type.REQUEST_PENDING;
        else if (cm.status == ClubMembership.Status.MEMBER)
            t = MessageItem.Type.REQUEST_ACCEPTED;

        // Example: a REQUESTED membership yields the sprite name message_icon_REQUEST_PENDING.
        icon.spriteName = "message_icon_" + t.ToString();

        // Messages about a club show the other player's avatar; messages addressed to the local
        // player show the club icon instead.
        SetPhoto(cm.is_for_club ? cm.player : null);

        // In every branch, %1 is replaced by the player's name and %2 by the club's name; texts
        // aimed at the local player fill only %2. Only INVITED (not for club) and REQUESTED (for
        // club) show the answer buttons under a confirmation header; every other status is
        // information only.
        if (cm.status == ClubMembership.Status.BANNED)
        {
            header.text = Localization.Get("information_UC");

            string s = String.Empty;

            if (cm.is_for_club)
            {
                s = Localization.Get("playerBanned");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("youveBeenBanned");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.INVITATION_REFUSED)
        {
            header.text = Localization.Get("information_UC");

            string s = String.Empty;

            if (cm.is_for_club)
            {
                s = Localization.Get("playerRefusedInvitation");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("youRefusedInvitation");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.INVITATION_CANCELLED)
        {
            header.text = Localization.Get("information_UC");

            string s = String.Empty;

            if (cm.is_for_club)
            {
                s = Localization.Get("playerCancelledInvitation");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("youCancelledInvitation");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.INVITED)
        {
            string s = String.Empty;

            if (cm.is_for_club)
            {
                header.text = Localization.Get("information_UC");

                s = Localization.Get("playerInvited");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);

                SetButtonsVisible(false);
            }
            else
            {
                // An invitation to the local player needs a decision, so it gets the confirmation
                // header and visible buttons.
                header.text = Localization.Get("confirmation_UC");

                s = Localization.Get("youveBeenInvited");
                s = s.Replace("%2", cm.club.name);

                SetButtonsVisible(true);
                // Accept is disabled while the local player already belongs to a club, and decline
                // stays available; Update applies this flag every frame.
                enableStates[0] = !FishingClubInterface.GetInstance().player.club_member;

                // The info button will open the inviting club's page.
                info = Info.CLUB;
            }

            message.text = s;
        }
        else if (cm.status == ClubMembership.Status.MEMBER)
        {
            header.text = Localization.Get("information_UC");

            string s = String.Empty;

            if (cm.is_for_club)
            {
                s = Localization.Get("playerNowMember");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("youNowMember");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.REQUESTED)
        {
            string s = String.Empty;

            if (cm.is_for_club)
            {
                // A join request seen from the club side needs an answer, so the buttons show and
                // the info button opens the requesting player's profile.
                header.text = Localization.Get("confirmation_UC");

                s = Localization.Get("playerRequestedMembership");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);

                info = Info.PLAYER;

                SetButtonsVisible(true);
            }
            else
            {
                header.text = Localization.Get("information_UC");

                s = Localization.Get("youveRequestedMembership");
                s = s.Replace("%2", cm.club.name);

                SetButtonsVisible(false);
            }

            message.text = s;
        }
        else if (cm.status == ClubMembership.Status.REQUEST_REFUSED)
        {
            string s = String.Empty;

            header.text = Localization.Get("information_UC");

            if (cm.is_for_club)
            {
                s = Localization.Get("playerRequestRefused");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("yourRequestRefused");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.REQUEST_CANCELLED)
        {
            string s = String.Empty;

            header.text = Localization.Get("information_UC");

            if (cm.is_for_club)
            {
                s = Localization.Get("playerRequestCancelled");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("yourRequestCancelled");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }
        else if (cm.status == ClubMembership.Status.LEFT)
        {
            string s = String.Empty;

            header.text = Localization.Get("information_UC");

            if (cm.is_for_club)
            {
                s = Localization.Get("playerLeftClub");
                s = s.Replace("%1", cm.player.name);
                s = s.Replace("%2", cm.club.name);
            }
            else
            {
                s = Localization.Get("youveLeftClub");
                s = s.Replace("%2", cm.club.name);
            }

            message.text = s;
            SetButtonsVisible(false);
        }

        // Stored after all branches so that OnColorButtonClick and the listener act on the
        // membership this row currently displays.
        membership = cm;

        // The info button is visible only when a branch above chose CLUB or PLAYER.
        btnInfo.gameObject.SetActive(info != Info.NONE);
    }
    
    /// <summary>
    /// A null player hides the photo and its backdrop and shows the club icon; otherwise the avatar
    /// loads asynchronously and OnImageLoaded assigns it when it arrives.
    /// </summary>
    void SetPhoto(PlayerInRanking p)
    {
        photo.gameObject.SetActive(p != null);
        photo_back.gameObject.SetActive(p != null);
        clubIcon.gameObject.SetActive(p == null);

        if (p != null)
        {
            ImageProxy.GetImage(p.avatar_url, OnImageLoaded);
        }
    }

    void SetButtonsVisible(bool b)
    {
        foreach (ColorButton cb in buttons)
            cb.gameObject.SetActive(b);
    }

    /// <summary>
    /// Each completed load overwrites the photo texture; the url argument is not checked.
    /// </summary>
    void OnImageLoaded(Texture t, string url)
    {
        photo.mainTexture = t;
    }

    /// <summary>
    /// Matches the clicked ColorButton by reference: the two answer buttons go to the listener, and
    /// the info button opens a modal.
    /// </summary>
    void OnColorButtonClick(ColorButton cb)
    {
        if (cb == buttons[0])
        {
            listener(this, membership, true);
        }
        else if (cb == buttons[1])
        {
            listener(this, membership, false);
        }
        else if (cb == btnInfo)
        {
            // CLUB opens the club modal with the club id; PLAYER opens the profile modal with the
            // player id followed by 1. With NONE the button is hidden, so nothing happens.
            if (info == Info.CLUB)
                UIController.GetInstance().ShowModal("CLUB", new int[] { membership.club.id });
            else if (info == Info.PLAYER)
                UIController.GetInstance().ShowModal("PROFILE", new int[] { membership.player.id, 1 });
        }
    }
    /// <summary>
    /// Chooses what the info button opens; SetData sets it.
    /// </summary>
    private enum Info
    {
        NONE,
        PLAYER,
        CLUB
    };
}
