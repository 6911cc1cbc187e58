/*
 * Pauses a running mission behind a popup. Update holds Time.timeScale at 0 every frame until
 * OnResume sets the resumed flag, and the restart and menu paths set the scale back to 1 before
 * changing scene. Init localizes and re-fonts the texts, syncs the sound and music switches, fills
 * in the mission title and description, and reveals one dogtag icon per dogtag found. OnResume
 * also restores tutorial timing and input state when the tutorial scene is active.
 */
using Localizables;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseGUI : GUIPopup
{

    /// <summary>
    /// In Init, each entry's text object receives Localization.Localize of its ID.
    /// </summary>
    public LocalizedData[] LocalizableTexts;
	public Button btn_resume;
    public Button btn_restart;
    public Button btn_menu;
    
	[Space(8)]    
	public Text MissionTitle;
	public Text MissionDescr;
	public Text MissionType;

    [Space(8)]
	public Image SoundsButton;
	public Image Soundsledon;
	public Image Soundsledoff;
	public Image MusicButton;
	public Image Musicledon;
	public Image Musicledoff;
    
    [Space(8)]
	public Sprite SwitchOn;
	public Sprite SwitchOff;
	public Sprite ledYellow;
	public Sprite ledRed;
	public Sprite ledGray;

    /// <summary>
    /// Parent of the dogtag icons, whose children are named "1", "2" and so on.
    /// </summary>
    public GameObject dogtags;

    /// <summary>
    /// Set by OnResume; while it is false, Update forces Time.timeScale to 0 each frame.
    /// </summary>
    private bool resumed;

    private float timeout = 0.2f;

    public void Init()
    {
        // Includes inactive children. Every Text gets the localized font, and that font's texture
        // is set to point filtering with anisotropic filtering off.
        foreach (Text t in GetComponentsInChildren<Text>(true))
        {
            t.font = Localization.GetFont();
            t.font.material.mainTexture.filterMode = FilterMode.Point;
            t.font.material.mainTexture.anisoLevel = 0;
        }

        foreach (LocalizedData t in LocalizableTexts)
        {
            t.textObject.text = Localization.Localize(t.ID);
        }

        RefreshSoundButtons();

        var okButtonList = new List<Button>();
        okButtonList.Add(btn_menu);
        okButtonList.Add(btn_restart);
        okButtonList.Add(btn_resume);
		InitOkButtons(okButtonList, () => OnResume());

		// The same three-sprite switch scheme as the options popup, with one LED lit: yellow for
		// on, red for off.
		SoundsButton.sprite = User.IsSoundEnabled?SwitchOn:SwitchOff;
		Soundsledon.sprite = User.IsSoundEnabled?ledYellow:ledGray;
		Soundsledoff.sprite = !User.IsSoundEnabled?ledRed:ledGray;

		MusicButton.sprite = User.IsMusicEnabled?SwitchOn:SwitchOff;
		Musicledon.sprite = User.IsMusicEnabled?ledYellow:ledGray;
		Musicledoff.sprite = !User.IsMusicEnabled?ledRed:ledGray;

        // Outside the tutorial the title uses Level - 1, e.g. mission.Level 5 is shown as 4
        // through the MISSION_TITLE format.
        if (!CGame.Instance.IsTutorial)
        {
            MissionTitle.text = string.Format(Localization.Localize("MISSION_TITLE"),
                                              CGame.gameManager.mission.Level - 1);
        }
        else
        {
            MissionTitle.text = Localization.Localize("TUTORIAL");    
        }
        

		// The description key uses the same offset in every case, e.g. Level 5 reads "MISSION_4".
		MissionDescr.text = Localization.Localize("MISSION_" + (CGame.gameManager.mission.Level - 1));
		MissionType.text = string.Empty;


      // Activates children "1" to "n" for n found dogtags, e.g. 2 found turns on "1" and "2".
      for(int dogi = 0; dogi < User.GetFoundDogtags(CGame.gameManager.mission.Level); dogi++) {
                		    dogtags.transform.Find((dogi+1).ToString()).gameObject.SetActive(true);

                		    }
    }
       
    private void RefreshSoundButtons()
    {
    }
    
    /// <summary>
    /// Shared restart path. It resets saveable state, closes the popup and sets the time scale to 1
    /// before reloading, since Update held it at 0. The active scene's build index is cast to
    /// eApplicationLevel and loaded again.
    /// </summary>
    private void restart() {
        SaveableObject.Init(); 
        CGame.popupLayer.ClosePauseGUI();
                
        Time.timeScale = 1.0f;
        CGame.gameManager.ironbirdachi = false;
        User.gamestartend = true;
        CGame.Instance.ChangeApplicationLevel((CGame.eApplicationLevel)SceneManager.GetActiveScene().buildIndex);
    }

    // ***********************************************************************
    ///<summary>
    /// upon call of this function, the popup closes itself and loads the 
    /// current mission again
    ///</summary>
    // ***********************************************************************
	public void OnRestart()
    {
        SoundManager.Instance.PlayGUIBack();
		// Called on every restart attempt, before the tutorial and fuel checks.
		CGame.gameManager.ShowInterstitial(false);
        
        if(CGame.Instance.IsTutorial)
        {
            restart();
            return;
        }
        
		// Without the fuel IAP the player must confirm first: the back button does nothing and the
		// restart button runs restart.
		if (!User.HasIAP_fuel) {
			CGame.popupLayer.ShowDialogGUI (Localization.Localize ("RESTART_TITLE"), Localization.Localize ("RESTART_DESC"), () => {
				return;
			}, () => {
                restart();
            }, Localization.Localize ("back"), Localization.Localize ("restart"));

		} else {
            restart();
		}
    }
       
       
       
    // ***********************************************************************
    ///<summary>
    /// upon call of this function, the popup closes itself and returns to the
    /// main menu
    ///</summary>
    // ***********************************************************************
    public void OnMenu()
    {
			User.gamestartend = true;
			// Mission select is shown unless this is the tutorial and TUTORIAL_PLAYED is not 1, so
			// leaving any normal mission sets it.
			User.ShowMissionSelect = !CGame.Instance.IsTutorial || PlayerPrefs.GetInt("TUTORIAL_PLAYED", 0) == 1;
			
            SaveableObject.Init();
            SoundManager.Instance.PlayGUIBack();
            CGame.popupLayer.ClosePauseGUI();
            
            // The time scale is restored before the scene change so the menu does not start with
            // time stopped.
            Time.timeScale=1.0f;

            User.Save(true);

            CGame.Instance.ChangeApplicationLevel(CGame.eApplicationLevel.menu);
    }
     

    // ***********************************************************************
    ///<summary>
    /// upon call of this function, the popup closes itself and resumes the game
    ///</summary>
    // ***********************************************************************    
	public void OnResume()
    {
            // Set first so that Update stops forcing the time scale to 0.
            resumed = true;
            SoundManager.Instance.PlayGUITap();

            if (SceneManager.GetActiveScene().buildIndex == (int)CGame.eApplicationLevel.tutorial)
            {
                // FindObjectsOfTypeAll also returns inactive objects; only the first Tutorial
                // found is handled.
                Tutorial[] tuts = Resources.FindObjectsOfTypeAll<Tutorial>();

                if (tuts.Length > 0)
                {
                    // Each branch stops the tutorial's coroutines. Restore, PickUp, Rescue,
                    // TakeOff3 and unlisted states resume at 0.001 speed. The Land, TakeOff2,
                    // Destroy and EndMission states resume at full speed with the tutorial's
                    // original fixed step. The other listed states keep the current scale, which
                    // Update has held at 0.
                    switch (tuts[0].currentState)
                    {
                        case Tutorial.eTutorialState.Restore:
                            Time.timeScale = 0.001f;
                            tuts[0].StopAllCoroutines();
                            break;
                        case Tutorial.eTutorialState.PickUp:
                        case Tutorial.eTutorialState.Rescue:
                        case Tutorial.eTutorialState.TakeOff3:
                            Time.timeScale = 0.001f;
                            tuts[0].StopAllCoroutines();
                            break;
                        case Tutorial.eTutorialState.TakeOff1:
                        case Tutorial.eTutorialState.RotateLeft:
                        case Tutorial.eTutorialState.GoLeft:
                        case Tutorial.eTutorialState.RotateRight:
                        case Tutorial.eTutorialState.LeftHUD:
                        case Tutorial.eTutorialState.Radar1:
                        case Tutorial.eTutorialState.Tilt:
                        case Tutorial.eTutorialState.Land3:
                        case Tutorial.eTutorialState.RotateUp:
                        case Tutorial.eTutorialState.RotateDown:
                            tuts[0].StopAllCoroutines();
                            break;
                        case Tutorial.eTutorialState.Land1:
                        case Tutorial.eTutorialState.Land2:
                        case Tutorial.eTutorialState.TakeOff2:
                        case Tutorial.eTutorialState.Destroy:
                        case Tutorial.eTutorialState.EndMission:
                            Time.timeScale = 1.0f;
                            Time.fixedDeltaTime = tuts[0].OriginalFixedDeltaTime;
                            tuts[0].StopAllCoroutines();
                            break;
                        default:
                            Time.timeScale = 0.001f;
                            tuts[0].StopAllCoroutines();
                            break;
                    }

                    // Input is re-enabled and both held flags are cleared, so a press held when
                    // the pause opened does not stay active.
                    Tutorial.isInputEnabled = true;
                    tuts[0].leftInputHeld = false;
                    tuts[0].rightInputHeld = false;
                }

            }
            else
            {
                Time.timeScale = 1f;
            }




	    // Closed on both paths, after the time scale has been set.
	    CGame.popupLayer.ClosePauseGUI();
    }
    
    public void OnMusic() {
        SoundManager.Instance.PlayGUITap();
        User.IsMusicEnabled=!User.IsMusicEnabled;    

        if (User.IsMusicEnabled)
        {
            // In-mission music goes through the game manager, whereas the options popup uses the
            // menu music.
            CGame.gameManager.InitMusic();
        }
        else
        {
            CGame.gameManager.DestroyMusic();
        }

        MusicButton.sprite = User.IsMusicEnabled?SwitchOn:SwitchOff;
		Musicledon.sprite = User.IsMusicEnabled?ledYellow:ledGray;
		Musicledoff.sprite = !User.IsMusicEnabled?ledRed:ledGray;

        User.Save(true);
    }

    public void OnSound() {
        SoundManager.Instance.PlayGUITap();
        User.IsSoundEnabled=!User.IsSoundEnabled;            

        SoundsButton.sprite = User.IsSoundEnabled?SwitchOn:SwitchOff;
		Soundsledon.sprite = User.IsSoundEnabled?ledYellow:ledGray;
		Soundsledoff.sprite = !User.IsSoundEnabled?ledRed:ledGray;

        // Sound changes refresh the music only when a game manager exists.
        if (CGame.gameManager != null) {
            CGame.gameManager.RefreshMusic();
        }
        User.Save(true);
    }
      
    // ***********************************************************************
    ///<summary>
    /// guarantees that the gamescene is paused as long as the pause popup is 
    /// open
    ///</summary>
    // ***********************************************************************
    private void Update()
        {
            base.Update();
            
            // Any positive scale is forced back to 0 until OnResume runs, so game time stays
            // frozen even if something else raises it while the popup is open.
            if (Time.timeScale > 0 && !resumed)
            {            
                Time.timeScale=0.0f;
            }
            
            if(gameObject.activeInHierarchy)
                timeout -= Time.unscaledTime;
        }

}
