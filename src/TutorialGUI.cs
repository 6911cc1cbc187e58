using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial overlay: the step's title and description and which screen half to touch. Tutorial
/// switches the tap hint, the swipe image and the border highlights itself.
/// </summary>
public class TutorialGUI : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public GameObject TapToContinue;
    public GameObject SwipeupImage;
    [Space(8)]
    public GameObject leftTouch;
    public GameObject rightTouch;
    [Space(8)]
    public GameObject border;
    public GameObject border_capacity;
    public GameObject border_mission;
    public GameObject border_money;
    public GameObject border_radar;
    public GameObject border_time;
    public GameObject border_weapons;

    /// <summary>
    /// A touch value of 0 or more marks that half of the screen to touch, -1 none; -4 asks for a
    /// swipe up.
    /// </summary>
    public void Init(string title, string text, int leftTouch, int rightTouch)
    {
        Title.text = title;
        Description.text = text;
        this.leftTouch.SetActive(leftTouch >= 0);
        this.rightTouch.SetActive(rightTouch >= 0);
        SwipeupImage.SetActive(leftTouch == -4 || rightTouch == -4);
    }
}
