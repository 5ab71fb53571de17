/*
 * Shows the window for broken gear. SetData fills the broken rod or line text from the game event
 * and, when the event carries an offer, its name, description, first price and image. Missing out
 * hides the modal and restarts the round, while the close button only restarts the round. Taking
 * the offer buys it when it can be bought, keeping the modal inactive until the purchase callback.
 * Otherwise it opens the out-of-money window.
 */
using UnityEngine;

public class GearBrokenController : MonoBehaviour, IModalWindow {
	public UILabel specialOfferDescription;
	public UILabel specialOffer;
	public UILabel gearBroken;
	public GameObject btnClose;
	public ColorButton missOut;
	public ColorButton getOffer;

	public UITexture specialOfferImage;

	public BackgroundLabel priceTag;
	public CurrencyIndicator currency;

	private Offer offer;
	private FishingClubInterface _interface;
	
	private ModalController mc;		
	
	void Awake() {
		// Assigning with = replaces any click handler already on the button.
		UIEventListener.Get(btnClose).onClick = Close;
		
		_interface = FishingClubInterface.GetInstance();
	}

	private void Close(GameObject go) {
		GameController.GetInstance().StartRound();
	}
	
	void Start () {
	}

	void Update () {
	}

	public void OnShow(int[] param) {
		TextNotification.GetInstance().FadeOut();
	}
	public void OnHide() {}

	public void SetData(TFCGameObject data) {
		GameEvent gameEvent = (GameEvent)data;		
		
		// Item types other than rod and line leave the label text unchanged.
		if(gameEvent.item.item_type.type == ItemType.Type.ROD)
			gearBroken.text = Localization.Get("yourRodBroke");
		else if(gameEvent.item.item_type.type == ItemType.Type.LINE)
			gearBroken.text = Localization.Get("yourLineBroke");
		
		offer = gameEvent.offer;
		if (offer != null) {
			specialOffer.text = Localization.Get("specialOffer_UC") + ": " + offer.name;
			specialOfferDescription.text  = offer.description;
			priceTag.SetText(offer.pricing.prices[0].quantity.ToString("N0", ConfigController.GetInstance().cultureInfo));
			// Any price type other than hard currency shows the soft currency icon.
			currency.SetType(offer.pricing.prices[0].type != Amount.Type.HARDCURRENCY ? CurrencyIndicator.Type.SOFT : CurrencyIndicator.Type.HARD);
			
			ImageProxy.GetImage(offer.image_url, OnOfferImageLoaded);
		}
	}
	
	private void OnOfferImageLoaded(Texture t, string url) {
		specialOfferImage.mainTexture = t;
	}

	public bool HasSign() { return false; }
	
	
	/// <summary>
	/// Raises the color button click event.
	/// </summary>
	/// <param name='cb'>
	/// Cb.
	/// </param>
	void OnColorButtonClick ( ColorButton cb ) {
		if ( cb == missOut ) {
			UIController.GetInstance().HideModal();
			Close(null);
		} else if ( cb == getOffer ) {
			if ( offer != null ) {
				if(offer.can_buy){
					mc = NGUITools.FindInParents<ModalController>(gameObject);
					mc.Deactivate();
					_interface.ShopBuyOffer(ConfigController.GetInstance().CurrentSpot, offer, true, delegate(Wallet wallet)
					{
						mc.Activate();
					});
				}else{
					// The first value is 0 for hard currency and 1 for any other type; the second
					// is the price quantity.
					UIController.GetInstance().ShowModal("OUT_OF_MONEY", 
							new int[2]{ offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY ? 0 : 1, offer.pricing.prices[0].quantity });
				}
			}
		}
	}
}
