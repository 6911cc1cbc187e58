namespace Localizables
{
    /// <summary>
    /// The game's languages, in the order the options' language dial cycles through them; MAX ends the cycle.
    /// </summary>
    public class Language
    {
        public enum eLanguage
        {
            English,
            French,
            Italian,
            German,
            Spanish,
            Portugal,
            Russian,
            Korean,
            SimplifiedChinese,
            TraditionalChinese,
            Japanese,
            MAX
        }
    }
}
