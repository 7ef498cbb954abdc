namespace Enums
{
    /// <summary>
    /// The popups MainUiSystem shows one at a time. None is the default: no popup open.
    /// </summary>
    public enum Popups
    {
        None,
        PurchaseSuccess,
        NeedMoney,
        DailyBox,
        GiftSuccess,
        WonderReceived,
        CloudNeedFacebook,
        CloudAutosave,
        SaveSync,
        CloudError,
        CloudSaved,
        CloudLoaded,
        CityUnlocked,
        PassiveIncome,
        UnknownError,
        Tutorial
    }
}
