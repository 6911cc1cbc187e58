/// <summary>
/// The store's products. The values are fixed: ShopPopupGUI.OnBuy and IngameOfferGUI.OnBuy get them
/// as ints from their buttons (0 Hind, 7 Checkpoint, 8 HindFullCPFuel, 11 Blockhawk, 12 HawkPack).
/// </summary>
public enum eIAP
{
    Hind = 0,
    CoinPack1 = 1,
    CoinPack2 = 2,
    CoinPack3 = 3,
    CoinPack4 = 4,
    Fuel = 5,
    NoAds = 6,
    Checkpoint = 7,
    HindFullCPFuel = 8,
    DoubleReward = 9,
    CheckpoinSave = 10,
    Blockhawk = 11,
    HawkPack = 12,
    SuperPack = 13
}
