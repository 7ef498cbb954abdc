/*
 * Checks store purchases from the menu's store screen, the city's store tab, the need-money popup
 * and the specials panel. A purchase is paid only if StandInBilling.PayNextPurchase was called
 * before the press. Otherwise the billing answers unpaid, and the tests check that gems, coins,
 * wonder cards, the donation flag and the purchase list stay unchanged. Granted goods are read
 * back from ScoreSystem and BuildingsPool, and a restart confirms that the donation and the
 * purchase list were saved.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.UI.LocationTabs;
using Enums;
using Locations;
using Store;
using UI;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils;
using Xunit;

/// <summary>
/// Job 22: buying in the store through the billing stand-in, the purchase-success and need-money
/// popups, and the special offers.
/// </summary>
public class MetaStoreTests : MetaTest
{
    /// <summary>
    /// Wonder cards are counted as the sum of unlocked upgrades over all wonders, so cards from any
    /// wonder add up.
    /// </summary>
    private static int WonderCards => PersistentSingleton<BuildingsPool>.Instance.GetAllWonders().Sum(w => w.UpgradesUnlocked);

    [Fact]
    public void ABuyInTheStoreIsAnsweredUnpaidAndGrantsNothing()
    {
        Boot();
        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(MenuScreens.Store, Find<MainUiSystem>().CurrentScreen);
        // The ad tip shows for a player who has not donated. After a paid purchase it is hidden.
        Assert.True(Find<StoreScreen>().AdTip.gameObject.activeSelf);

        // The reply names the item taken from the button's tag.
        Assert.Equal("pressed BuyButton.OnClick for gems_small", Input("press BuyButton.OnClick @gems_small"));
        EngineLoop.RunSeconds(1f);

        Assert.Equal(0, (int) Score.Gems);
        Assert.False(Save.Donated);
        Assert.Empty(Save.Purchases);
        Assert.Equal(Popups.None, Find<MainUiSystem>().CurrentPopup);
        AssertNoExceptions();
    }

    [Fact]
    public void TheCitysStoreTabSellsTheStoresItems()
    {
        BootIntoCityWith(save => { });
        Input("press LocationTabsSystem.set_CurrentTab Store");

        // Only the next purchase is paid. The need-money test shows that a press without this call
        // stays unpaid.
        StandInBilling.PayNextPurchase();
        Assert.Equal("pressed BuyButton.OnClick for gems_small", Input("press BuyButton.OnClick @gems_small"));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(50, (int) Score.Gems);
        AssertNoExceptions();
    }

    /// <summary>
    /// A receipt the store did not sign is not taken as paid.
    /// </summary>
    [Fact]
    public void AForgedReceiptGrantsNothing()
    {
        Boot();
        var product = PersistentSingleton<IapManager>.Instance.GetProductById("gems_large");
        // The receipt is written onto the product through reflection. Its signature is not one the
        // store made.
        typeof(Product).GetProperty("receipt").SetValue(product, "{\"Store\":\"StandInBilling\",\"TransactionID\":\"T1\",\"ProductID\":\"gems_large\","
            + "\"PurchaseDate\":\"2024-01-01T00:00:00Z\",\"BundleID\":\"" + Application.identifier + "\",\"Signature\":\"AAAA\"}");
        // PurchaseEventArgs is built through its non-public constructor, so ProcessPurchase can be
        // fed this product directly without going through the buy button.
        var args = (PurchaseEventArgs) Activator.CreateInstance(typeof(PurchaseEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] {product}, null);
        PersistentSingleton<IapManager>.Instance.ProcessPurchase(args);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(0, (int) Score.Gems);
        Assert.False(Save.Donated);
        Assert.Empty(Save.Purchases);
        Assert.Equal(Popups.None, Find<MainUiSystem>().CurrentPopup);
        AssertNoExceptions();
    }

    /// <summary>
    /// Rows give each item's expected gems, coins and wonder cards. gems_large also brings 3 wonder
    /// cards.
    /// </summary>
    [Theory]
    [InlineData("gems_small", 50, 0, 0)]
    [InlineData("gems_large", 500, 0, 3)]
    // 1000 coins are 3 crowns, which cross two free-wonder thresholds.
    [InlineData("coins_pack", 0, 1000, 2)]
    [InlineData("wonders_pack", 0, 0, 2)]
    public void APaidPurchaseGrantsItsGoodsMarksTheDonationAndShowsTheSuccess(string item, int gems, double coins, int wonders)
    {
        Boot();
        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        EngineLoop.RunSeconds(1f);

        StandInBilling.PayNextPurchase();
        Input("press BuyButton.OnClick @" + item);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(gems, (int) Score.Gems);
        // The boot save starts without coins, so the coins read back are exactly the ones granted.
        Assert.Equal(coins, Score.GetCoins("Megapolis"));
        Assert.Equal(wonders, WonderCards);
        Assert.Equal(Popups.PurchaseSuccess, Find<MainUiSystem>().CurrentPopup);
        Assert.Equal(item, Find<PurchaseSuccessPopup>().ItemPanel.Item.SystemName);
        Assert.True(Save.Donated);

        Restart();
        Assert.True(Save.Donated);
        Assert.Contains(item, Save.Purchases);
        Assert.Equal(gems, (int) Score.Gems);
        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        // A donation recorded before the restart hides the ad tip.
        Assert.False(Find<StoreScreen>().AdTip.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void TheNeedMoneyPopupOffersTheClosestItemAndBuyingItClosesIt()
    {
        BootIntoCityWith(save => { });
        // The player has no gems, so selecting RichGuy, priced at 50 gems, opens the need-money
        // popup.
        MetaProfileTests.ShowAvatar("RichGuy");
        Input("press AvatarsPopup.OnSelectClick");
        EngineLoop.RunSeconds(1f);

        var ui = Find<MainUiSystem>();
        Assert.Equal(Popups.NeedMoney, ui.CurrentPopup);
        // The shortfall is 50 gems, and gems_small is the item offered for it.
        Assert.Equal("gems_small", Find<NeedMoneyPopup>().BuyButton.BuyItem.SystemName);
        // Without PayNextPurchase this press is unpaid, so the popup stays open and no gems
        // arrive.
        Input("press BuyButton.OnClick @NeedMoneyScreen");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(Popups.NeedMoney, ui.CurrentPopup);
        Assert.Equal(0, (int) Score.Gems);

        StandInBilling.PayNextPurchase();
        Input("press BuyButton.OnClick @NeedMoneyScreen");
        EngineLoop.RunSeconds(1f);

        Assert.Equal(50, (int) Score.Gems);
        Assert.Equal(Popups.PurchaseSuccess, ui.CurrentPopup);
        // A paid buy replaces the need-money popup with the purchase success popup.
        Assert.Null(Find<NeedMoneyPopup>());
        AssertNoExceptions();
    }

    /// <summary>
    /// Rows: a shortfall of 50 gets gems_small, a shortfall of 90 gets gems_medium, and a shortfall
    /// of 400 gets gems_large. With 2000 needed, gems_large is still returned.
    /// </summary>
    [Theory]
    [InlineData(0, 50, "gems_small")]
    [InlineData(10, 100, "gems_medium")]
    [InlineData(100, 500, "gems_large")]
    [InlineData(0, 2000, "gems_large")]
    public void TheClosestItemCoversTheShortfallWithTheLeastLeftOver(int have, int price, string expected)
    {
        Boot();

        var item = Score.StoreItemsList.GetClosestToPrice(have, new Price(price.ToString(), Currency.Gems));

        Assert.Equal(expected, item.SystemName);
    }

    /// <summary>
    /// Rows: with capital 0 and no donation the offer is Novice. With capital 1000 it is Regular,
    /// and once donated it is Buyer. Each row gives the coins, gems and wonder cards that offer
    /// grants.
    /// </summary>
    [Theory]
    [InlineData(0, false, Specials.Novice, 1000, 0, 2)]
    [InlineData(1000, false, Specials.Regular, 0, 200, 2)]
    [InlineData(1000, true, Specials.Buyer, 0, 400, 4)]
    public void TheSpecialOfferFollowsPrestigeAndDonationAndIsBoughtFromItsPanel(double capital, bool donated, Specials offer, double coins, int gems, int wonders)
    {
        BootIntoCityWith(save =>
        {
            MetaSave.Capital(save, "Megapolis", capital);
            save.Donated = donated;
        });
        // Coins are compared as a difference, since the city may already hold some after opening.
        double coinsBefore = Score.GetCoins("Megapolis");

        // The offer's side button slides in a moment after the city opens.
        Input("wait 2");
        Input("press LocationUiSystem.ShowSpecialsPanel");
        EngineLoop.RunSeconds(1f);

        var specials = Find<SpecialsUi>();
        Assert.Equal(offer, specials.GetCurrentSpecial());
        var panel = specials.GetCurrentPanel();
        Assert.True(panel.gameObject.activeInHierarchy);
        // Opening the panel puts the location UI in the Specials state. The buy returns it to
        // Playing.
        Assert.Equal(LocationUiStates.Specials, Find<LocationUiSystem>().State.CurrentState);
        string item = panel.GetComponent<SpecialsPopup>().Item.SystemName;

        StandInBilling.PayNextPurchase();
        Input("press BuyButton.OnClick @" + item);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(coins, Score.GetCoins("Megapolis") - coinsBefore);
        Assert.Equal(gems, (int) Score.Gems);
        Assert.Equal(wonders, WonderCards);
        Assert.Equal(LocationUiStates.Playing, Find<LocationUiSystem>().State.CurrentState);
        AssertNoExceptions();
    }
}
