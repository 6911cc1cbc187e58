/// <summary>
/// A store product as the game knows it: its id, its eIAP and the amount it gives (coins, fuel).
/// </summary>
public class IAPItem
{
    public string id;
    public eIAP type;
    public int ammount;

    public IAPItem(eIAP type, int ammount)
    {
        this.type = type;
        this.id = type.ToString();
        this.ammount = ammount;
    }
}
