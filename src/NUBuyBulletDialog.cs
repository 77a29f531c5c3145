/*
 * Dialog for buying ammunition clips for one turret's weapon. Init binds the turret to a
 * BuyBulletsService, resets the clip count to zero, picks the icon and per-unit price by weapon
 * type, and shows the dialog. The increase, decrease and max buttons change _clipCount;
 * UpdateDialog pushes it into the service and refreshes the totals and button states. Buying or
 * closing each invokes the stored callback once and then clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUBuyBulletDialog : NUDialog<NUBuyBulletDialog>
{
    public Sprite cannonAmmo;
    public Sprite gatlingAmmo;

    public Image bulletSprite;
    public Text bulletsText;
    public Text priceText;
    
    private Text _buyClipAmountCenter;
    private Text _totalPrice;
    private Text _buyButtonText;
    public Button buyButton;
    public Button maxButton;
    public Button leftButton;
    public Button rightButton;
    
    /// <summary>
    /// Created in Awake, so Init can only run after Awake.
    /// </summary>
    private BuyBulletsService _service;
    private Turret _turret;
    private int _clipCount;
    /// <summary>
    /// Used only for the per-unit price label; the total comes from the service's BasePrice.
    /// </summary>
    private float _clipCost;

    private DialogResult CallBackResult { get; set; }

    private void Awake()
    {
        _totalPrice  = transform.GetTransformInChildren( "TotalPriceValue" ).GetComponent<Text>();
        _buyClipAmountCenter = transform.GetTransformInChildren( "CenterValueText" ).GetComponent < Text>();
        _buyButtonText = buyButton.transform.GetTransformInChildren( "BuyButtonText" ).GetComponent<Text>();

        buyButton.onClick.AddListener(OnTradeButtonClick);
        maxButton.onClick.AddListener(OnMaxButtonClick);
        leftButton.onClick.AddListener(OnDecreaseButtonClick);
        rightButton.onClick.AddListener(OnIncreaseButtonClick);

        _service = new BuyBulletsService();
    }

    public void Init( Turret turret, DialogResult callback )
    {
        CallBackResult = callback;
        _turret = turret;
        _service.Init( turret );
        _clipCount = 0 ;

        // Cannon and howitzer share one icon, gatling has its own, and any other weapon type shows
        // none.
        bulletSprite.sprite = (turret.Weapon.WeaponType == EWeaponType.CannonTurret || turret.Weapon.WeaponType == EWeaponType.HowitzerTurret)
                                ? cannonAmmo
                                : (turret.Weapon.WeaponType == EWeaponType.GatlingTurret)
                                      ? gatlingAmmo
                                      : null;

        // Other weapon types leave _clipCost and priceText as the previous Init set them.
        switch(turret.Weapon.WeaponType) {
            case EWeaponType.GatlingTurret:
                _clipCost = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.defaultGatlingClipCost;
                priceText.text = "(" + UIHelper.MoneyToString(_clipCost, true, false, false);
                priceText.text += " per clip".Localize(ELCategory.Items) + ")";
                break;
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret: 
                _clipCost = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.defaultCannonBallCost;
                priceText.text = "(" + UIHelper.MoneyToString(_clipCost, true, false, false);
                priceText.text += " per ball".Localize(ELCategory.Items) + ")";
                break;
        }

        
        SetDialogLocalizedCaption( _turret.Name.Localize( ELCategory.Name ) );
        UpdateDialog();
        Show( true );
    }

    private void OnTradeButtonClick()
    {
        // Only a successful Buy adds ammunition and saves. The callback below still receives true
        // either way.
        if( Game.player.Buy( Game.economyManager.TownEconomy, _service ) )
        {
            // Added bullets are clips times BaseMagazineSize; for example, 3 clips of 20 add 60 to
            // TotalBullets.
            _turret.Weapon.TotalBullets += _service.ClipCount * _turret.Weapon.BaseMagazineSize;
            _turret.Weapon.Reload( _turret.Weapon.BaseReloadTime );
            
            // save game
            Singleton<StationCarriageManager>.instance.SaveData();
        }

        if( CallBackResult != null ) { 
            CallBackResult( true );
            CallBackResult = null;
        }
        Show( false );
    }
    
    public void OnIncreaseButtonClick() {
        _clipCount++;
        UpdateDialog();
    }

    public void OnDecreaseButtonClick() {
        _clipCount--;
        UpdateDialog();
    }

    private void OnMaxButtonClick() {
        // Fills the remaining room, counting the loaded magazine. With MaxBullets 200,
        // TotalBullets 50, MagazineSize 30 and BaseMagazineSize 20, the room is 120, which gives 6
        // clips.
        _clipCount = Mathf.CeilToInt ((_turret.Weapon.MaxBullets - _turret.Weapon.TotalBullets - _turret.Weapon.MagazineSize) / _turret.Weapon.BaseMagazineSize);
        UpdateDialog();
    }

    private void UpdateDialog()
    {
        // Counts shown below use the service's ClipCount as set here, not _clipCount directly.
        _service.SetClips( _clipCount );
        int bulletCount             = _service.ClipCount * _turret.Weapon.BaseMagazineSize;
        _totalPrice.text            = UIHelper.MoneyToString( _service.BasePrice, true, false, false );
        // Shows the total after purchase (bought bullets, loaded magazine and reserve) against
        // MaxBullets.
        bulletsText.text            = ( bulletCount + _turret.Weapon.MagazineSize + _turret.Weapon.TotalBullets ) + " / " + _turret.Weapon.MaxBullets;
        _buyButtonText.text         = "Buy {price}".Localize(ELCategory.Items).Replace( "{price}", UIHelper.MoneyToString( _service.BasePrice, true, false, false ) );
        _buyClipAmountCenter.text   = ( _service.ClipCount > 0 ) ? "+" + _service.ClipCount * _turret.Weapon.BaseMagazineSize : string.Empty;
        // Buying needs at least one clip and the economy's approval of the service's price.
        buyButton.interactable      = Game.economyManager.CheckPossibleToBuy( _service ) && _clipCount > 0;
        // Increase and max are disabled once the total would reach MaxBullets.
        maxButton.interactable = rightButton.interactable =  bulletCount + _turret.Weapon.MagazineSize + _turret.Weapon.TotalBullets < _turret.Weapon.MaxBullets;
        leftButton.interactable = _clipCount > 0;
        
    }

    public override void OnCloseAction()
    {
        // Closing without buying reports false to the callback.
        if( CallBackResult != null ) { 
            CallBackResult( false );
            CallBackResult = null;
        }
        base.OnCloseAction();
    }
}
