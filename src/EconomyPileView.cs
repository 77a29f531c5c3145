/*
 * Shows a pile of economy items in the world with a floating label giving its item count and, on
 * market grids only, its price. InitView creates the label under this view's transform, Start then
 * finds the label's text parts, and UpdateItem rewrites the text only when the price or count
 * differs from the last values written. A separate copy of the pile's model can be loaded on
 * demand, shown, and later destroyed.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class EconomyPileView : ItemView<EconomyPile, EconomyPileContext>
{
    private GameObject _pileLabel;
    private GameObject _fakeView;

    private int _prevQuantity;
    private float _prevPrice;

    private GameObject _priceTag;
    private Text _priceLabel;
    private Text _quantityLabel;

    [UsedImplicitly]
    private void Start()
    {
        // Relies on InitView having run before Start, so that _pileLabel already exists.
        _priceTag = _pileLabel.transform.FindChild("Panel/Tag").gameObject;
        _priceLabel = _priceTag.transform.FindChild("Price").GetComponent<Text>();
        _quantityLabel = _pileLabel.transform.FindChild("Panel/Quantity").GetComponent<Text>();
    }

    public override void InitView(EconomyPile model, EconomyPileContext context)
    {
        base.InitView(model, context);

        _pileLabel = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefEconomyPileLabel);
        _pileLabel.transform.SetParent(cachedTransform, false);
    }

    public GameObject GetFakeView()
    {
        if (_fakeView == null)
        {
            // The copy is created once and reused by later calls until DismissFakeView destroys
            // it.
            _fakeView = EconomyPile.Factory.Instance.LoadViewModel(Model.ViewUris, 1);
        }

        _fakeView.SetActive(true);
        return _fakeView;
    }

    public void DismissFakeView()
    {
        if (_fakeView != null)
        {
            _fakeView.SetActive(false);
            Destroy(_fakeView);
            _fakeView = null;
        }
    }

    protected override void UpdateItem()
    {
        if (Model == null || cachedTransform == null || parentTransform == null || Station.Instance == null || Camera.main == null)
        {
            return;
        }

        // The quantity text is turned to face the main camera's direction every frame, before the
        // change check.
        _quantityLabel.transform.forward = Camera.main.transform.forward;

        // Both previous values start at zero, so an empty pile priced at zero writes no text until
        // one of them changes.
        if (MathHelper.AreFloatsNotEqual(_prevPrice, Model.Price) || _prevQuantity != Model.Items.Count)
        {
            bool isMarket = ItemManager.IsMarketGrid(Model.GridId);

            _priceLabel.text = UIHelper.MoneyToString(Model.Price, true, false, false);
            _prevPrice = Model.Price;

            _prevQuantity = Model.Items.Count;

            _priceTag.gameObject.SetActive(isMarket);
            _quantityLabel.text = "x" + Model.Items.Count;
        }
    }
}
