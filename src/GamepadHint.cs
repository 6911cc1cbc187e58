/*
 * Shows a gamepad hint overlay on PC only and fades it out when dismissed. Start turns the overlay
 * off on other platforms and once User.firstStartHint is set. Visible either fades it out through
 * the Hide coroutine, recording that the hint was seen, or shows it fully opaque. It also switches
 * between a dimmed backdrop with a dismiss line and a clear pause-style one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GamepadHint : MonoBehaviour
{
    public Canvas canvas;
    public CanvasGroup group;
    public Image panel;

    [Space(16)]
    public Text navigation;
    public Text back;
    public Text a;
    public Text b;
    public Text left;
    public Text right;

    [Space(16)]
    public Text dismiss;

    private void Awake() { }

    // Use this for initialization
    void Start()
    {
        // Replaces any inspector assignment with this object's own CanvasGroup, which Hide fades.
        group = GetComponent<CanvasGroup>();

        if (PlatformChecker.PlatformType != PlatformTypes.PC)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Both branches below deactivate, so on PC the overlay only stays up while
            // firstStartHint is still false.
            if (User.firstStartHint && (SceneManager.GetActiveScene().buildIndex == (int)CGame.eApplicationLevel.menu))
            {
                gameObject.SetActive(false);
                return;
            }

            if (User.firstStartHint)
            {
                gameObject.SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Refresh()
    {
        navigation.text = Localization.Localize("hint_navigate");
        back.text = Localization.Localize("hint_back");
        a.text = Localization.Localize("hint_a");
        b.text = Localization.Localize("hint_b");
        left.text = Localization.Localize("hint_left");
        right.text = Localization.Localize("hint_right");

        dismiss.text = Localization.Localize("hint_dismiss");
    }

    public void Visible(bool visible, bool pause = false)
    {
        if (PlatformChecker.PlatformType != PlatformTypes.PC)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (!visible)
            {
                // Started by name so the StopCoroutine("Hide") call in the show branch can cancel
                // a fade in progress; setting firstStartHint makes later Start calls turn the
                // overlay off.
                StartCoroutine("Hide");
                User.firstStartHint = true;
            }
            else
            {
                StopCoroutine("Hide");
                canvas.gameObject.SetActive(visible);
                group.alpha = 1;
            }

            // Pause mode gets a fully transparent panel and no dismiss text; otherwise the panel
            // is a 75% opaque black backdrop.
            panel.color = pause ? new Color(0, 0, 0, 0) : new Color(0, 0, 0, 0.75f);
            dismiss.gameObject.SetActive(!pause);
        }
    }

    IEnumerator Hide()
    {
        float t = 0;
        while (t < 1)
        {
            // Unscaled time keeps the fade running while Time.timeScale is zero; alpha falls as
            // fast as t rises, so at 60 fps about 60 frames take it from 1 to roughly 0.
            t += Time.unscaledDeltaTime;
            group.alpha -= Time.unscaledDeltaTime;
            yield return null;
        }

        canvas.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();

        // Restored after the canvas is off so the next show starts fully opaque.
        group.alpha = 1;
    }
}
