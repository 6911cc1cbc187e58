using UnityEngine.UI;

/// <summary>
/// A text on a screen and the key of the string it shows.
/// </summary>
[System.Serializable]
public class LocalizedData
{
    public string ID;
    public Text textObject;
}
