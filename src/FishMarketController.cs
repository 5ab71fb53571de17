/*
 * Shows the fish market window: it loads the player's unsold catches and the available deals for
 * the current spot, lets the player page through deals by button or horizontal swipe, and either
 * closes the shown deal or sells all fish. OnShow only raises loadContent. The next Update sends
 * one FishMarket request, guarded by isLoading, and its callback fills the labels, activates the
 * modal and picks the first deal that can be closed. Selling all or closing a deal deactivates the
 * modal and, on success, raises loadContent again so the same path reloads the data. Update also
 * steps the market tutorial.
 */
using System;
using System.Collections;
using UnityEngine;
using TheFishingClub.Analytics;

public class FishMarketController : MonoBehaviour, IModalWindow {
	public UILabel regularPrice;
	public UILabel dealBonus;
	public UILabel youEarn;
	public UILabel totalValue;
	public UILabel dealIndex;
	public UIButton btnNavigateLeft;
	public UIButton btnNavigateRight;
	public UIGrid dealGrid;
	public ColorButton btnMakeDeal;
	public ColorButton btnSellAllFish;
	public UIButton btnClose;
	[SerializeField] private UITexture avatar; 
	[SerializeField] private UILabel avatarText;
	[SerializeField] private Spinner avatarSpinner;
	public DealItem[] dealItems;
	private FishingClubInterface _interface;
	private ConfigController _controller;
	/// <summary>
	/// Set to ask Update for a reload of the market data; isLoading blocks a second request while
	/// one is pending.
	/// </summary>
	private bool loadContent;
	private bool isLoading;
	private SellableCatch[] catches;
	private Deal[] deals;
	/// <summary>
	/// Position of the shown deal in deals; SetDealData and the button checks compare it with
	/// deals.Length before indexing.
	/// </summary>
	private int _index;
	/// <summary>
	/// Drag summed from touch deltas since the last step or release; a step fires once its x part
	/// passes 50 pixels.
	/// </summary>
	private Vector2 touchDistance = Vector2.zero;
	private ModalController _mc;
	private string sDeal;
	private bool showAlbum;
	/// <summary>
	/// Set after a swipe step so one touch moves at most one deal; cleared when no touch is down.
	/// </summary>
	private bool _waitForTouchRelease;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		_interface = FishingClubInterface.GetInstance();
		_controller = ConfigController.GetInstance();
		UIEventListener.Get(btnNavigateLeft.gameObject).onClick += OnNavigationClick;
		UIEventListener.Get(btnNavigateRight.gameObject).onClick += OnNavigationClick;
		// Both stay off until the load callback calls SetNavigation.
		btnNavigateLeft.isEnabled = false;
		btnNavigateRight.isEnabled = false;
		_index = 0;
		_mc = GetComponent(typeof(ModalController)) as ModalController;
		sDeal = Localization.Get("deal_UC");
	}
	
	/// <summary>
	/// Handles the navigation click.
	/// </summary>
	/// <param name='go'>
	/// Go.
	/// </param>
	private void OnNavigationClick(GameObject go) {
		if ( Tutorial.GetInstance().GetCurrentEvent() == TutorialEvent.TEvent.MT_CLOSE_DEAL ) {
            Tutorial.GetInstance().HideEvent();
        }
		// The index is not clamped here; it relies on SetNavigation having disabled the button at
		// each end.
		if (go == btnNavigateLeft.gameObject ) {
			_index--;
		} else if ( go == btnNavigateRight.gameObject ) {
			_index++;
		}
		SetDealData();
		SetNavigation();
	}

	/// <summary>
	/// Sets the header.
	/// </summary>
	private void SetHeader(){
		// With _index 0 and four deals the label shows the localized word followed by 1/4.
		dealIndex.text = sDeal + " " + (_index + 1) + "/" + (deals.Length);
	}
		
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		if ( loadContent && !isLoading ) {
			isLoading = true;
			_interface.FishMarket( _controller.CurrentSpot, delegate( SellableCatch[] _catches ) {
				totalValue.text = _interface.total_sc_value_of_unsold_fish.ToString( "N0", _controller.cultureInfo );
				catches = _catches;
				_mc.Activate();
				btnSellAllFish.SetEnabled( _interface.total_sc_value_of_unsold_fish > 0 );
				deals = _interface.deals;

				// Falls back to index 0 when no deal can be closed.
				_index = 0;
				for ( int i = 0; i < deals.Length; i++ ) {
					if ( deals[i].can_close ) {
						_index = i;
						break;
					}
				}
				SetDealData();
				SetNavigation();
				isLoading = loadContent = false;
			});
		}
		
		// The checks run left to right, so deals[_index] is read only after the index is known to
		// be below deals.Length.
		btnMakeDeal.SetEnabled( _mc.isActive && !isLoading && _index < deals.Length && deals[_index].can_close );
		btnClose.isEnabled = _mc.isActive && !isLoading;

		if ( !isLoading && !loadContent ) {
			if ( Input.touchCount > 0 && _mc != null && _mc.isActive ) {
				if ( !_waitForTouchRelease ) {
					Touch touch = Input.GetTouch(0);
					touchDistance += touch.deltaPosition;
					// A leftward drag (negative x) shows the next deal and a rightward one the
					// previous. At either end the index stays put, but the view is still refreshed
					// and the touch is still consumed.
					if ( Mathf.Abs( touchDistance.x ) > 50 ) {
						if ( 	touchDistance.x < 0 && 
								deals != null && 
								_index < deals.Length - 1 ) {
							_index++;
						} else if ( touchDistance.x > 0 && 
									deals != null && 
									_index > 0 ) {
							_index--;
						}
						SetDealData();
						SetNavigation();
						touchDistance = Vector2.zero;
						_waitForTouchRelease = true;
					}
				}
			} else {
				touchDistance = Vector2.zero;
				_waitForTouchRelease = false;
			}

			TutorialController _tutC = TutorialController.GetInstance();
			Tutorial t = Tutorial.GetInstance();

			// At most one tutorial event starts per frame, and only when none is showing: sell all
			// while fish can be sold, then close the market once nothing is left, then close a
			// deal when the shown one can be closed and no message box is open.
			if ( t.GetCurrentEvent() == TutorialEvent.TEvent.NONE && _tutC.IsMarketTutActive() && btnSellAllFish.IsEnabled() ) {
				_tutC.ShowEvent(TutorialEvent.TEvent.MT_SELL_ALL);
				t.SetFinger( TutorialHand.State.TAP, btnSellAllFish.transform.position, 0 );
			}
			else if ( t.GetCurrentEvent() == TutorialEvent.TEvent.NONE && _tutC.IsEventActive(TutorialEvent.TEvent.MT_CLOSE_MARKET) && _tutC.IsMarketTutActive() && !btnSellAllFish.IsEnabled() ) {
				_tutC.ShowEvent(TutorialEvent.TEvent.MT_CLOSE_MARKET);
				t.SetFinger( TutorialHand.State.TAP, btnClose.transform.position, 315 );
			}
			else if ( t.GetCurrentEvent() == TutorialEvent.TEvent.NONE && _tutC.IsEventActive(TutorialEvent.TEvent.MT_MARKET_BUTTON2) && deals != null && _index < deals.Length && deals[_index].can_close && !UIController.GetInstance().IsMessageBoxVisible() ) {
				_tutC.ShowEvent(TutorialEvent.TEvent.MT_CLOSE_DEAL);
				t.SetFinger( TutorialHand.State.TAP, btnMakeDeal.transform.position, 0 );
			}
		}
		
		if (isLoading) {
			return;		
		}
	}

	/// <summary>
	/// Sets the navigation.
	/// </summary>
	private void SetNavigation() {
		btnNavigateLeft.isEnabled = _index > 0;
		btnNavigateRight.isEnabled = _index < deals.Length - 1;
	}
	
	/// <summary>
	/// Sets the data.
	/// </summary>
	private void SetDealData () {
		// When deals is empty or the index is past its end, the previous values stay on screen.
		if ( _index >= deals.Length) return;
		Deal d = deals[_index];
		dealBonus.text = "+" + d.sc.boost_percent + "%";
		regularPrice.text = d.sc.value.ToString( "N0", _controller.cultureInfo );
		youEarn.text = d.sc.boosted_value.ToString( "N0", _controller.cultureInfo );

		// Slots beyond the deal's requirements get null. For example, three slots and two
		// requirements leave the third slot cleared.
		for(int i = 0; i < dealItems.Length; i++) {
			dealItems[i].SetData(i >= d.requirements.Length ? null : d.requirements[i]);
		}
		SetHeader();
		btnMakeDeal.SetEnabled( deals[_index].can_close );
	}
	
	/// <summary>
	/// Raises the show event.
	/// </summary>
	/// <param name='param'>
	/// Parameter.
	/// </param>
	public void OnShow( int[] param ) {
		SetAvatar();
		loadContent = true;
		isLoading = false;
		// Old values are cleared and both action buttons stay locked until the load callback in
		// Update sets them again.
		totalValue.text = "0";
		UIController.GetInstance().SetSign( GetComponent<ModalController>(), SignController.State.FISHMARKET, 0);
		foreach ( DealItem di in dealItems ) {
			di.SetData( null );
		}
		// A null param means no album. Otherwise param[0] == 1 makes ClickClose reopen the album.
		showAlbum = param != null && param[0] == 1;
		btnSellAllFish.SetEnabled(false);
		btnMakeDeal.SetEnabled(false);
	}

	/// <summary>
	/// Sets the avatar.
	/// </summary>
	private void SetAvatar() {
		// The text key ends with the current location id, so each location has its own dealer
		// line.
		avatarText.text = Localization.Get("fishmonger.deal-text.loc" + ConfigController.GetInstance().CurrentLocation.id);
		avatar.mainTexture = null;
		avatarSpinner.Show();
		ImageProxy.GetImage(ConfigController.GetInstance().CurrentLocation.mobile_fish_dealer_image_url, OnAvatarLoaded);
	}


	/// <summary>
	/// Raises the avatar loaded event.
	/// </summary>
	/// <param name='tex'>
	/// Tex.
	/// </param>
	private void OnAvatarLoaded(Texture tex, string url) {
		avatarSpinner.Hide();
		avatar.mainTexture = tex;
	}
	
	/// <summary>
	/// Raises the hide event.
	/// </summary>
	public void OnHide() {
		Tutorial t = Tutorial.GetInstance();
		TutorialController ctrl = TutorialController.GetInstance();
		
		// Closing the market during its tutorial step confirms the market chain before any event
		// is hidden.
		if ( t.GetCurrentEvent() == TutorialEvent.TEvent.MT_CLOSE_MARKET ) {
			ctrl.ConfirmMarketChain();
		}
		Tutorial.GetInstance().HideEvent();
	}


	/// <summary>
	/// Handles the color button click.
	/// </summary>
	/// <param name='btn'>
	/// Btn.
	/// </param>
	public void OnColorButtonClick ( ColorButton btn ) {
		if ( btn == btnSellAllFish ) {
			// During the sell-all tutorial step the confirmation is skipped and the sale runs at
			// once.
			if ( Tutorial.GetInstance().GetCurrentEvent() == TutorialEvent.TEvent.MT_SELL_ALL ) {
                OnMessageBoxClick( 1 );
            } else {
            	// The button ids 1 and 0 stand for yes and no; OnMessageBoxClick sells only for id
            	// 1.
            	UIController.GetInstance().ShowMessageBox(
					MessageBoxController.Type.CONFIRMATION,
					Localization.Get("reallySellAll"),
					new int[]{1,0},
					new MessageBoxController.ButtonType[]{
						MessageBoxController.ButtonType.GREEN,
						MessageBoxController.ButtonType.RED
					},
					new string[]{Localization.Get("yes_UC"),Localization.Get("no_UC")},
					gameObject
				);
			}
			Tutorial.GetInstance().HideEvent();
			
		} else if ( btn == btnMakeDeal ) {
			TutorialController.GetInstance().ConfirmMakeDealChain();
			// The window stays inactive until the reload started by the callback reactivates it in
			// Update, or until no catches are found to close the deal.
			_mc.Deactivate();

			DealPicker picker = new DealPicker();
			ArrayList sellableCatches = picker.PickCatchesForDeal(catches, deals[_index]);
			
			// When the picker returns null, no request is sent and the modal is reactivated at
			// once.
			if(sellableCatches != null){
				_interface.CloseDeal(
					_controller.CurrentSpot, 
					deals[_index], 
					sellableCatches, 
					new ArrayList(), 
					delegate( BoostedValue revenue ) {
                        Analytics.CustomEvent("Fishmonger:CloseDeal");
                        Analytics.CustomEvent("CashIn:SellFish", revenue.boosted_value);
						// Reloads through Update so the deal list and totals reflect the closed
						// deal.
						loadContent = true;
						isLoading = false;
                    }
 				);
			} else {
				_mc.Activate();
			}
		}
	}


	/// <summary>
	/// Clicks the close.
	/// </summary>
	public void ClickClose() {
		UIController.GetInstance().HideModal();
		// Reopens the album with the player's id and 1. Otherwise the wallet is updated unless
		// CheckSCEvent returns true.
		if (showAlbum) {
			UIController.GetInstance().ShowModal("ALBUM", new int[]{ _interface.player.id, 1 });
		}else if (!UIController.GetInstance().CheckSCEvent())
				_interface.UpdateWalletAfterClaim();
	}
	
	/// <summary>
	/// Raises the message box click event.
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	private void OnMessageBoxClick(int id){
		if (id == 1) {
			Tutorial.GetInstance().HideEvent();
			// The modal stays inactive until the sale callback triggers the reload, whose own
			// callback reactivates it.
			_mc.Deactivate();
			
			btnSellAllFish.SetEnabled(false);
			_interface.SellAllFish ( 
									_controller.CurrentSpot,
									new ArrayList(),
									delegate( BoostedValue boostedValue ) {
                                        Analytics.CustomEvent("Fishmonger:SellAll");
                                        Analytics.CustomEvent("CashIn:SellFish", boostedValue.boosted_value);
										loadContent = true;
										isLoading = false;
				                    }
								);
		}
	}

	
	/// <summary>
	/// Sets the data.
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	public void SetData( TFCGameObject data ) {}
	/// <summary>
	/// Determines whether this instance has sign.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has sign; otherwise, <c>false</c>.
	/// </returns>
	public bool HasSign() {
		return false;
	}
}
