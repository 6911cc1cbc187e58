/*
 * Mission map menu. Init binds each active SelectMissionItemGUI child, in order, to the mission
 * one above its index, and fills the star and dogtag totals. It then computes a normalised
 * horizontal scroll target x for the last played mission, which Update eases the map toward until
 * it is close enough to snap. Tapping a mission goes through OnSelectMission: if the level is
 * reached and the stars are enough, PopupLayer shows its details, and otherwise it shows a locked
 * dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SelectMissionGUI : GUIMenu
{
    public Image MissionItemHolder;

    public Button btn_back;
    public Text ownedStarsLabel;
    [Space(8)]
    public ScrollRect mapScrollRect;

    public RectTransform mapRect;

    private Mission SelectedMission;
    public Text dogtags;
    public List<Sprite> dogTagSprites;

	private List<SelectMissionItemGUI> selectMissionItemGUIs = new List<SelectMissionItemGUI>();
    RectTransform nextMission;

    [SerializeField]
    RectTransform mapFrame;
    /// <summary>
    /// x is the normalised scroll target that Update moves toward; there becomes true once it is
    /// reached and stops any further movement.
    /// </summary>
    float x, y;
    bool there = false;
	
	public void Init()
	{		
        SelectedMission = GameSettings.GetMission(User.LastLevelPlayed);
        if (SelectedMission == null)
            SelectedMission = GameSettings.GetMission(1);
		        
        InitMissions();

        // The anchored x of item index 40 serves as the spacing unit, so the map needs at least 41
        // items or the list indexer throws.
        float space = selectMissionItemGUIs[40].GetComponent<RectTransform>().anchoredPosition.x;
        // LastLevelPlayed is 1-based, so level 5 maps to index 4, and level 0 or below maps to
        // index 0.
        int actualIndex = Mathf.Max(User.LastLevelPlayed - 1, 0);

        // Clamps the last played level to the item count, e.g. level 60 with 50 items gives index
        // 49; level 0 gives index 0.
        actualIndex = actualIndex < selectMissionItemGUIs.Count ? actualIndex : selectMissionItemGUIs.Count - 1;

        RectTransform actual = selectMissionItemGUIs[actualIndex].GetComponent<RectTransform>();
        RectTransform prev = selectMissionItemGUIs[Mathf.Max(actualIndex - 1, 0)].GetComponent<RectTransform>();


        x = actual.anchoredPosition.x / space - (mapFrame.sizeDelta.x / this.GetComponent<RectTransform>().localScale.x) / space;
        
        ownedStarsLabel.text = User.CollectedStars.ToString();

        InitOkButtons(null, delegate()
        {
            OnBack();
        });


        dogtags.text = User.GetAllFoundDogtags().ToString();

        actual = selectMissionItemGUIs[actualIndex].GetComponent<RectTransform>();
        // Padding is half the viewport width as a fraction of the scrollable width, which pulls
        // the target back so the item sits mid-view. With content 4000, viewport 1000 and the item
        // at x 2000: point 2000/3000 = 0.667, padding 1000/3000*0.5 = 0.167, target 0.5.
        float padding = (mapScrollRect.GetComponent<RectTransform>().rect.width / (mapRect.sizeDelta.x - mapScrollRect.GetComponent<RectTransform>().rect.width) * 0.5f);
        float point = actual.anchoredPosition.x / (mapRect.sizeDelta.x - mapScrollRect.GetComponent<RectTransform>().rect.width);
        // The map jumps straight to x here; Update's easing acts only while the reported scroll
        // position differs from x.
        mapScrollRect.horizontalNormalizedPosition = x = point - padding;

    }

    private void InitMissions()
    {
        // Cleared first so a repeated Init does not append duplicates.
        selectMissionItemGUIs.Clear();
        // GetComponentsInChildren without includeInactive skips inactive children, which shifts
        // every later item's mission number.
        selectMissionItemGUIs.AddRange(this.gameObject.GetComponentsInChildren<SelectMissionItemGUI>());

        for (int i = 0; i < selectMissionItemGUIs.Count; i++)
        {
            // Item i shows mission i+1; an item without a mission is only logged, keeps a null
            // mission, and its own Update then does nothing.
            Mission m = GameSettings.GetMission(i + 1);
            if (m == null)
            {
                Logger.Log("mission null! " + i);
            }
            else
            {
                selectMissionItemGUIs[i].Init(m);
            }
        }
    }

    public void OnSelectMission(int id)
    {
        //target mission can be selected
        SoundManager.Instance.PlayGUITap();

        SelectedMission = GameSettings.GetMission(id);

        // Three cases: reached with enough stars opens details. Reached but short of stars shows
        // the missing count, e.g. 30 needed with 22 owned shows 8. A level beyond ActLevel asks to
        // unlock the previous one.
        if (id <= User.ActLevel && SelectedMission.unlockCondition.stars <= User.CollectedStars)
        {
            CGame.popupLayer.ShowMissionDetailsGUI(id);
        }
        else if (id <= User.ActLevel && SelectedMission.unlockCondition.stars > User.CollectedStars)
        {
			CGame.popupLayer.ShowDialogGUI(string.Format(Localization.Localize("NEED_MORE_STAR_TITLE"), SelectedMission.unlockCondition.stars - User.CollectedStars), Localization.Localize("NEED_MORE_STARS_DESCRIPTION"),
							   delegate()
				               {
				               }, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.Locked);			
        }
        else
        {
			CGame.popupLayer.ShowDialogGUI(Localization.Localize("UNLOCK_PREV_LEVEL_TITLE"), Localization.Localize("UNLOCK_PREV_LEVEL_DESCRIPTION"),
				               delegate()
				               {
				               }, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.Locked);
        }
    }

    public void OnBack()
    {
        //back pressed
        SoundManager.Instance.PlayGUIBack();
        CGame.menuLayer.CloseSelectMissionGUI();
        CGame.menuLayer.ShowMainMenuGUI();
    }

    public void OnAchievements()
    {
        SoundManager.Instance.PlayGUITap();
        if (PluginManager.social != null) PluginManager.social.ShowAchievements();
    }

    public void OnLeaderboards()
    {
        SoundManager.Instance.PlayGUITap();
        if (PluginManager.social != null) PluginManager.social.ShowLeaderboards();
    }

    void Update()
    {
        base.Update();

        // scroll to actual mission if not on there
        if (x != mapScrollRect.horizontalNormalizedPosition && !there)
        {
            // Moves at 0.1 normalised units per second of unscaled time, clamped so it never
            // passes x; going from 0.2 to 0.5 takes about 3 seconds.
            if (x > mapScrollRect.horizontalNormalizedPosition)
                mapScrollRect.horizontalNormalizedPosition = Mathf.Clamp(mapScrollRect.horizontalNormalizedPosition + Time.unscaledDeltaTime / 10.0f, mapScrollRect.horizontalNormalizedPosition, x);
            else if (x < mapScrollRect.horizontalNormalizedPosition)
                mapScrollRect.horizontalNormalizedPosition = Mathf.Clamp(mapScrollRect.horizontalNormalizedPosition - Time.unscaledDeltaTime / 10.0f, x, mapScrollRect.horizontalNormalizedPosition);

            // Within 0.001 of the target it snaps exactly and sets there, ending the scroll for
            // good.
            if (Mathf.Abs(x - mapScrollRect.horizontalNormalizedPosition) < 0.001f)
            {
                mapScrollRect.horizontalNormalizedPosition = x;
                there = true;
            }
        }
    }
}
