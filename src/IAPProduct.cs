/// <summary>A store product as the store lists it: its price and the price's currency.</summary>
public class IAPProduct
{
    public string currency;
    public string price;
}
