using UnityEngine;

namespace Localizables
{
    /// <summary>
    /// Keeps the texts of its screen in the current language: Work sets every listed text from its key again.
    /// </summary>
    public class TextLocalizer : MonoBehaviour
    {
        public LocalizedData[] LocalizableTexts;

        void Start()
        {
            Work();
        }

        public void Work()
        {
            if (LocalizableTexts == null)
                return;
            foreach (LocalizedData data in LocalizableTexts)
            {
                if (data.textObject != null)
                    data.textObject.text = Localization.Localize(data.ID);
            }
        }
    }
}
