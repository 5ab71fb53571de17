/*
 * Links the current game profile to a Facebook login and, when the server reports two accounts,
 * lets the player pick which one to keep. Buttons only set flags; Update then starts the
 * asynchronous auth call once per request, and its callback chooses the next view. The first
 * request goes out with chosenPlayerId 0; if the reply needs a decision, both players are stored
 * and shown side by side, and clicking one fills chosenPlayerId so that Yes sends a second request
 * for that player. SetView swaps panels, buttons and label text.
 */
using UnityEngine;

public class ConnectProfileController : MonoBehaviour, IModalWindow
{
    enum View
    {
        INTRO,
        SELECT_ACCOUNT,
        CONFIRM_ACCOUNT,
        ACCOUNT_SELECT_SUCCESS,
        ACCOUNT_CONNECT_SUCCESS}

    ;
    [SerializeField]
    PlayerProfile[] profile;
    [SerializeField]
    GameObject panelIntro;
    [SerializeField]
    GameObject panelAccount;
    [SerializeField]
    GameObject line;
    [SerializeField]
    UIGrid grid;
    [SerializeField]
    UILabel label;
    [SerializeField]
    GameObject btnsYesNo;
    [SerializeField]
    GameObject btnClose;
    [SerializeField]
    UIButton btnConnect;

    FishingClubInterface _interface;
    int chosenPlayerId;
    bool isLoading;
    bool needsLoading;
    Player _currentPlayer;
    Player _existingPlayer;
    bool neededSelection;
    ModalController mc;
    View currentView;

    /// <summary>
    /// Resets state each time the window is shown. The select listeners on both profile cards are
    /// attached here, so OnClickSelect only fires after OnShow. mc is fetched before SetView
    /// because SetView calls mc.Activate.
    /// </summary>
    public void OnShow(int[] param)
    {
        mc = GetComponent<ModalController>();
        SetView(View.INTRO);
        // A chosenPlayerId of 0 means no player has been chosen yet. With 0, the next load runs
        // the plain Facebook auth instead of the choose-player call.
        chosenPlayerId = 0;
        isLoading = needsLoading = false;
        neededSelection = false;
        _interface = FishingClubInterface.GetInstance();
        profile[0].selectListener = new OnClickProfileSelect(OnClickSelect);
        profile[1].selectListener = new OnClickProfileSelect(OnClickSelect);
        btnConnect.isEnabled = true;
    }

    void SetView(View view)
    {
        currentView = view;
        if (view == View.INTRO)
        {
            panelIntro.SetActive(true);
            panelAccount.SetActive(false);
            btnsYesNo.SetActive(false);
            btnClose.SetActive(true);
        }
        else
        {
            panelIntro.SetActive(false);
            panelAccount.SetActive(true);
            line.SetActive(view == View.SELECT_ACCOUNT);
            btnsYesNo.SetActive(view == View.CONFIRM_ACCOUNT);
            // INTRO never reaches this branch, so the close button shows only on the two success
            // views. It is hidden on SELECT_ACCOUNT and CONFIRM_ACCOUNT.
            btnClose.SetActive(view == View.INTRO || view == View.ACCOUNT_CONNECT_SUCCESS || view == View.ACCOUNT_SELECT_SUCCESS);
            if (view == View.SELECT_ACCOUNT)
            {
                label.text = Localization.Get("chooseGameAccount");
            }
            else
            {
                if (view == View.CONFIRM_ACCOUNT)
                {
                    label.text = Localization.Get("profileSelectionConfirmation");
                }
                else
                {
                    if (view == View.ACCOUNT_SELECT_SUCCESS)
                    {
                        label.text = Localization.Get("successProfileSelect");
                    }
                    else
                    {
                        if (view == View.ACCOUNT_CONNECT_SUCCESS)
                        {
                            label.text = Localization.Get("successProfileConnect");
                        }
                    }
                }
            }
        }
        // Every view change re-activates the modal, which undoes the Deactivate done when a load
        // starts.
        mc.Activate();
    }


    /// <summary>
    /// needsLoading asks for a request, and isLoading keeps it to a single call while the request
    /// is pending. For example, OnClickConnect sets needsLoading true and isLoading false; the next
    /// frame sets isLoading, deactivates the modal and calls auth; later frames do nothing until
    /// the callback clears the flags.
    /// </summary>
    void Update()
    {
        if (needsLoading)
        {
            if (!isLoading)
            {
                isLoading = true;
                mc.Deactivate();
                LoadAnim.GetInstance().Show();
                if (chosenPlayerId == 0)
                {
                    Authentication.GetInstance().AdditionalFacebookAuth((bool success, bool mustDecide, Player currentPlayer, Player existingPlayer) =>
                    {
                        isLoading = needsLoading = false;
                        LoadAnim.GetInstance().Hide();
                        // mustDecide is checked before success. When the server reports two
                        // accounts, the player is asked first, and both Player objects are kept
                        // for OnClickNo and OnClickSelect.
                        if (mustDecide)
                        {
                            neededSelection = true;
                            _currentPlayer = currentPlayer;
                            _existingPlayer = existingPlayer;
                            PrepareSelect(currentPlayer, existingPlayer);
                            SetView(View.SELECT_ACCOUNT);
                        }
                        else
                        {
                            if (success)
                            {
                                var tc = TutorialController.GetInstance();
                                if (tc != null)
                                {
                                    tc.ConfirmAllChains();
                                }
                                // On success the single card shows the interface's current player,
                                // and any open tutorial chains are confirmed first.
                                PrepareSingleAccount(_interface.player, true);
                                SetView(View.ACCOUNT_CONNECT_SUCCESS);
                            }
                            else
                            {
                                // A failed auth that needs no decision closes the modal without
                                // showing a message.
                                UIController.GetInstance().HideModal();
                            }
                        }
                    });
                }
                else
                {
                    LoadAnim.GetInstance().Show();
                    // Second request: chosenPlayerId is non-zero here because OnClickSelect set it
                    // before the confirm view.
                    Authentication.GetInstance().AdditionalFacebookAuthChoosePlayer(chosenPlayerId, () =>
                    {
                        LoadAnim.GetInstance().Hide();
                        PrepareSingleAccount(_interface.player, true);
                        SetView(View.ACCOUNT_SELECT_SUCCESS);
                        var tc = TutorialController.GetInstance();
                        if (tc != null)
                        {
                            tc.ConfirmAllChains();
                        }
                    });
                }
            }
        }
    }

    void PrepareSingleAccount(Player p, bool withCheck)
    {
        // The second SetPlayer argument is true when no existing player is stored or when p is
        // that existing player. Card 1 is hidden, and the grid is repositioned to close the gap.
        profile[0].SetPlayer(p, _existingPlayer == null || p.id == _existingPlayer.id, false, withCheck);
        profile[1].gameObject.SetActive(false);
        grid.Reposition();
    }

    /// <summary>
    /// Shows both cards, current player first and existing player second. Both get true for the
    /// third argument and false for the fourth; only the existing player's card gets true for the
    /// second.
    /// </summary>
    void PrepareSelect(Player current, Player existing)
    {
        profile[0].SetPlayer(current, false, true, false);
        profile[0].gameObject.SetActive(true);
        profile[1].SetPlayer(existing, true, true, false);
        profile[1].gameObject.SetActive(true);
        grid.Reposition();
    }


    /// <summary>
    /// After a success view, hiding this modal also hides every other open modal. From the other
    /// views, only this one closes.
    /// </summary>
    public void OnHide()
    {
        if (currentView == View.ACCOUNT_CONNECT_SUCCESS || currentView == View.ACCOUNT_SELECT_SUCCESS)
        {
            UIController.GetInstance().HideAllModals();
        }
    }

    public bool HasSign()
    {
        return false;
    }

    public void SetData(TFCGameObject data)
    {
    }

    /// <summary>
    /// Disables the connect button so repeated clicks cannot queue another request. OnShow
    /// re-enables it.
    /// </summary>
    public void OnClickConnect()
    {
        btnConnect.isEnabled = false;
        needsLoading = true;
        isLoading = false;
    }

    public void OnClickYes()
    {
        needsLoading = true;
        isLoading = false;
    }

    /// <summary>
    /// Returns from the confirm view to the two-card choice, using the stored players.
    /// </summary>
    public void OnClickNo()
    {
        PrepareSelect(_currentPlayer, _existingPlayer);
        SetView(View.SELECT_ACCOUNT);
    }

    /// <summary>
    /// Maps the clicked id to a stored player: the existing player when its id matches, otherwise
    /// the current player for any other id. Only the chosen card is then shown, and the confirm
    /// view asks before any request is sent.
    /// </summary>
    void OnClickSelect(int playerId)
    {
        var toPlayer = _currentPlayer;
        if (_existingPlayer.id == playerId)
        {
            toPlayer = _existingPlayer;
        }
        chosenPlayerId = toPlayer.id;
        PrepareSingleAccount(toPlayer, false);
        SetView(View.CONFIRM_ACCOUNT);
    }

}
