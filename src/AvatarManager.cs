/// <summary>
/// Callback signatures for buying, map changes, profile selection, equipping, payment and repair;
/// only the equip callback returns bool.
/// </summary>
public delegate void OnBuyComplete( UISprite item, UITexture tex, bool equipImmediately, ItemType.Type it );

public delegate void OnChangeMap( MapNeedle needle );

public delegate void OnClickProfileSelect( int p );

public delegate bool OnEquip( Item item, bool b );

public delegate void OnPaymentComplete();

public delegate void OnRepairItem();
