/*
 * Drives the options popup. Init reads the stored User settings and login state into switch
 * sprites, LED sprites, labels and two rotating dials, and each button handler changes one
 * setting, redraws its controls and calls User.Save(true). FixedUpdate keeps the game-services
 * icon in step with the social plugin's login state. Init must run before OnLocalization, because
 * it fetches the TextLocalizer that OnLocalization uses. Cloud save and load move the PlayerPrefs
 * "saveData" string to and from the cloud-save plugin under one fixed file id, with a wait popup
 * shown until the callback arrives.
 */
using System;
using System.Collections.Generic;
using Prime31;
using CloudSave;
using System.Text;
using Localizables;
using UnityEngine;
using UnityEngine.UI;
public class OptionsGUI : GUIPopup
{
        public Button btn_close;

        public Text lbl_music;
        public Text lbl_sounds;
    	public Text lbl_control_difficulty;
        public Text lbl_control_button_label;
    	public Text lbl_gameServices;
        [Space(8)]
        public Image SoundsButton;
        public Image Soundsledon;
        public Image Soundsledoff;
        public Image MusicButton;
        public Image Musicledon;
    	public Image Musicledoff;
    
    	/// <summary>
    	/// Rotated about z to point at the current language; Init and OnLocalization set it from
    	/// the same angle table.
    	/// </summary>
    	public RectTransform LanguageDial;
        
        [Space(8)]
        public Image CloudSaveButton;
        public Image Cloudled;
        public Sprite CloudSaveButtonOn;
        public Sprite CloudSaveButtonOff;
        private bool change;
        [Space(8)]
        public Sprite SwitchOn;
        public Sprite SwitchOff;
        public Sprite ledYellow;
        public Sprite ledRed;
        public Sprite ledGray;
		public Sprite gameservices_on;
		public Sprite gameservices_off;
        [Space(8)]
        public Image qualitySwitch;
        public Image SwipeButton;
        public Image Swipeledon;
        public Image Swipeledoff;
        public Image gameServices;
        


      /// <summary>
      /// Fetched from this GameObject in Init and used by OnLocalization to re-apply localized
      /// texts after the language changes.
      /// </summary>
      private TextLocalizer Localizer;

        
        public void Init()
        {

        	Localizer = GetComponent<TextLocalizer>();
			// button initializations
			InitOkButtons(new System.Collections.Generic.List<Button>(), OnClose);
			// Uses the "gpgs" key on Android and "gamecenter" on every other platform;
			// OnLocalization repeats this after a language change.
			lbl_gameServices.text = Localization.Localize(Application.platform == RuntimePlatform.Android ? "gpgs" : "gamecenter");
			// The icon shows on only when a social plugin exists and reports a login; a null
			// plugin counts as logged out.
			if (PluginManager.social != null && PluginManager.social.IsLoggedIn())
				gameServices.sprite = gameservices_on;
			else
				gameServices.sprite = gameservices_off;
            
            Vector3 rot = Vector3.zero;
            switch (User.Quality)
            {
                case eQuality.mid:
                    rot = new Vector3(0, 0, 0);
                    break;
                case eQuality.high:
                    rot = new Vector3(0, 0, -33.66f);
                    break;
      			// Any quality value other than mid or high shows the low position.
      			default:
                case eQuality.low:
                    rot = new Vector3(0, 0, 33.66f);
                    break;
            }
            // Quaternion.Euler turns the z angle into the switch's local rotation, e.g. high gives
            // -33.66 degrees.
            qualitySwitch.transform.localRotation = Quaternion.Euler(rot);

			lbl_control_difficulty.text = User.ControlDifficulty==eControl.amateur?"amateur controls":"pro controls";

			// Each sound switch uses three sprites so exactly one LED is lit: enabled gives
			// SwitchOn, a yellow on-LED and a gray off-LED; disabled gives SwitchOff, a gray
			// on-LED and a red off-LED.
			SoundsButton.sprite = User.IsSoundEnabled?SwitchOn:SwitchOff;
			Soundsledon.sprite = User.IsSoundEnabled?ledYellow:ledGray;
			Soundsledoff.sprite = !User.IsSoundEnabled?ledRed:ledGray;

			MusicButton.sprite = User.IsMusicEnabled?SwitchOn:SwitchOff;
			Musicledon.sprite = User.IsMusicEnabled?ledYellow:ledGray;
			Musicledoff.sprite = !User.IsMusicEnabled?ledRed:ledGray;

			lbl_control_difficulty.text = User.ControlDifficulty==eControl.amateur?"ADVANCED FLIGHT OFF":"ADVANCED FLIGHT ON";
    		// Only amateur reads OFF; every other control value reads ON.
    		lbl_control_button_label.text = User.ControlDifficulty==eControl.amateur?"OFF":"ON";

			float Rot = 0;
            // Each language has a fixed dial angle in degrees, positive on one side of the dial
            // and negative on the other, e.g. German gives 101 and Russian -29. MAX and any
            // unlisted value keep Rot at 0.
            switch (Localization.Instance.CurrentLanguageId)
            {

                case Language.eLanguage.English:
                    Rot = 33;
                    break;
                case Language.eLanguage.French:
                    Rot = 56;
                    break;
                case Language.eLanguage.Italian:
                    Rot = 77;
                    break;
                case Language.eLanguage.German:
                    Rot = 101;
                    break;
                case Language.eLanguage.Spanish:
                    Rot = 126;
                    break;
                case Language.eLanguage.Portugal:
                    Rot = 142;
                    break;
                case Language.eLanguage.Russian:
                    Rot = -29;
                    break;
                case Language.eLanguage.Korean:
                    Rot = -50;
                    break;
                case Language.eLanguage.SimplifiedChinese:
                    Rot = -78;
                    break;
                case Language.eLanguage.TraditionalChinese:
                    Rot = -101;
                    break;
                case Language.eLanguage.Japanese:
                    Rot = -126;
                    break;
        case Language.eLanguage.MAX:
          default:
            break;
            }
            LanguageDial.localRotation = Quaternion.Euler(0,0,Rot);
        }



  
    /// <summary>
    /// Runs every physics step, so a login state that changes while the popup is open is shown
    /// without reopening it.
    /// </summary>
    private void FixedUpdate()
        {
		if (PluginManager.social != null && PluginManager.social.IsLoggedIn())
			gameServices.sprite = gameservices_on;
		else
			gameServices.sprite = gameservices_off;
	}

    // ***********************************************************************
    ///<summary>
    /// upon call of this function, this popup closes itself and
    /// returns to the main menu
    ///</summary>
    // ***********************************************************************
    public void OnClose()
        {
            SoundManager.Instance.PlayGUIBack();
            CGame.popupLayer.CloseOptionsGUI();
            CGame.menuLayer.ShowMainMenuGUI();
        }
       
    // ***********************************************************************
    ///<summary>
    /// upon call of this function, Muisc is set to On/Off
    ///</summary>
    // ***********************************************************************
    public void OnMusic()
        {
            SoundManager.Instance.PlayGUITap();
            // The flag is flipped first, so the branch and the sprites below read the new value.
            User.IsMusicEnabled=!User.IsMusicEnabled;
            
            // start music playback if Music is enabled now
            if(User.IsMusicEnabled) 
            {
                // Menu music is created or destroyed here, so the change is heard in the menu at
                // once.
                CGame.Instance.InitMenuMusic();
            }
            else
            {                
                CGame.Instance.DestroyMenuMusic();
            }
            
            MusicButton.sprite = User.IsMusicEnabled?SwitchOn:SwitchOff;
			Musicledon.sprite = User.IsMusicEnabled?ledYellow:ledGray;
			Musicledoff.sprite = !User.IsMusicEnabled?ledRed:ledGray;

            // save user settings
            User.Save(true);
        }
        // ***********************************************************************
    ///<summary>
    /// upon call of this function, Sounds is set to On/Off
    ///</summary>
    // ***********************************************************************
        public void OnSounds()
        {
            SoundManager.Instance.PlayGUITap();
            // Only the stored flag and the sprites change here; no playback is started or stopped.
            User.IsSoundEnabled=!User.IsSoundEnabled;
            
            SoundsButton.sprite = User.IsSoundEnabled?SwitchOn:SwitchOff;
			Soundsledon.sprite = User.IsSoundEnabled?ledYellow:ledGray;
			Soundsledoff.sprite = !User.IsSoundEnabled?ledRed:ledGray;

            // save user settings
            User.Save(true);
        }
    public void OnQuality()
    {
        SoundManager.Instance.PlayGUITap();
        // cycle through high-end - middle-end - low-end settings
        User.Quality=(eQuality)(((int)User.Quality)+1);
        if(User.Quality==eQuality.max)
            User.Quality=eQuality.low;
            
        // change appropriate settings according to quality
        CGame.Instance.UpdateQualitySettings();
                    
        // save user settings
        User.Save(true);        
        
        // The switch is redrawn after saving, with the same angle table as Init.
        Vector3 rot = Vector3.zero;
        switch (User.Quality)
        {
            case eQuality.mid:
                rot = new Vector3(0, 0, 0);
                break;
            case eQuality.high:
                rot = new Vector3(0, 0, -33.66f);
                break;
            default:
            case eQuality.low:
                rot = new Vector3(0, 0, 33.66f);
                break;
        }
        qualitySwitch.transform.localRotation = Quaternion.Euler(rot);
    }

        // ***********************************************************************
    ///<summary>
    /// upon call of this function, control difficulty is set to amateur/professional
    ///</summary>
    // ***********************************************************************
        public void OnControlDifficulty()
        {
            SoundManager.Instance.PlayGUITap();
            // cycle through amateur -> professional ->... settings
            User.ControlDifficulty=(eControl)(((int)User.ControlDifficulty)+1);
            if(User.ControlDifficulty==eControl.max)
                User.ControlDifficulty=eControl.amateur;            
      
            // save user settings
            User.Save(true);
            
            lbl_control_difficulty.text = User.ControlDifficulty==eControl.amateur?"ADVANCED FLIGHT OFF":"ADVANCED FLIGHT ON";
    		lbl_control_button_label.text = User.ControlDifficulty==eControl.amateur?"OFF":"ON";
        }
        
    
       
    public void OnLocalization()
        {
            SoundManager.Instance.PlayGUITap();
            // load next language
            Localization.Instance.ChangeNextLanguage();

			// Read after ChangeNextLanguage, so the dial points at the newly chosen language.
			float Rot = 0;
            switch (Localization.Instance.CurrentLanguageId)
            {
                
                case Language.eLanguage.English:
                    Rot = 33;
                    break;
                case Language.eLanguage.French:
                    Rot = 56;
                    break;
                case Language.eLanguage.Italian:
                    Rot = 77;
                    break;
                case Language.eLanguage.German:
                    Rot = 101;
                    break;
                case Language.eLanguage.Spanish:
                    Rot = 126;
                    break;
                case Language.eLanguage.Portugal:
                    Rot = 142;
                    break;
                case Language.eLanguage.Russian:
                    Rot = -29;
                    break;
                case Language.eLanguage.Korean:
                    Rot = -50;
                    break;
                case Language.eLanguage.SimplifiedChinese:
                    Rot = -78;
                    break;
                case Language.eLanguage.TraditionalChinese:
                    Rot = -101;
                    break;
                case Language.eLanguage.Japanese:
                    Rot = -126;
                    break;
        case Language.eLanguage.MAX:
          default:
            break;
            }
            LanguageDial.localRotation = Quaternion.Euler(0,0,Rot);
			// Requires Init to have run, because Localizer is assigned there.
			Localizer.Work();
			// Localized again with the new language, using the same platform choice as Init.
			lbl_gameServices.text = Localization.Localize(Application.platform == RuntimePlatform.Android ? "gpgs" : "gamecenter");
        
            User.Save(true);
         
         }
   
    // ***********************************************************************
    ///<summary>
    /// this function restores the IAP without buying it again, at the moment
    /// it restores ALL IAPs
    ///</summary>
    // *********************************************************************** 
    public void OnRestorePurchase()
    {
        SoundManager.Instance.PlayGUITap();

        // Without an IAP plugin the button only plays the tap sound.
        if(PluginManager.iap!=null)
            PluginManager.iap.RestorePurchase();
    
    }

    // ***********************************************************************
    ///<summary>
	/// upon call of this function, this popup logs you in or out on supported platforms.			
	///</summary>
    // ***********************************************************************     
    public void OnLogInOut()
        {
            SoundManager.Instance.PlayGUITap();
            // With no social plugin nothing logs in or out, but the settings are still saved.
            if(PluginManager.social!=null)
            {
                if(PluginManager.social.IsLoggedIn())
                {                    
                    PluginManager.social.Logout();
                    // UsesSocial records the requested state and is set right after the Logout or
                    // Login call, not on its result.
                    User.UsesSocial=false;

					Logger.Log("Logging out");					

                }
                else
                { 
                    PluginManager.social.Login();
                    User.UsesSocial=true;
					Logger.Log("Logging in");
                }                
            }
            // save user settings
            User.Save(true);
        }
       
private void CheckCloudSave(){

	GameObject cloudbutton = GameObject.Find("PopupLayer(Clone)/OptionsGUI(Clone)/btn_cloudsave/button2");
      	CloudSaveButton = cloudbutton.GetComponent<Image>();
	GameObject smalllight = GameObject.Find("PopupLayer(Clone)/OptionsGUI(Clone)/btn_cloudsave/led");
	Cloudled = smalllight.GetComponent<Image>();
}
       
public void OnSaveGames()
{
    SoundManager.Instance.PlayGUITap();

    // When there is no social plugin, or it reports no login, an Android alert with an empty title
    // asks the user to sign in.
    if(PluginManager.social!=null)
    {
		if(PluginManager.social.IsLoggedIn()) {

        } 
		else 
		{
			Prime31.EtceteraAndroid.showAlert (string.Empty, "To use Cloud Save You have to be signed in to GPGS!", "Ok");
        }
	}
    else
    {
        	Prime31.EtceteraAndroid.showAlert (string.Empty, "To use Cloud Save You have to be signed in to GPGS!", "Ok");
    }
}



    // ***********************************************************************
    ///<summary>
    /// upon call of this function, this popup closes itself and
    /// presents the credits in a credits popup
    ///</summary> 
    // ***********************************************************************
    public void OnCredits()
        {
            SoundManager.Instance.PlayGUITap();
            // close this popup and show credits popup
            CGame.popupLayer.CloseOptionsGUI();
            CGame.popupLayer.ShowCreditsGUI(false);
        }
       
       
public void OnSaveToCloud(){

	// A wait popup covers the UI until the save callback closes it, on success or failure.
	CGame.popupLayer.ShowWaitGUI("cloudsave");
	// User.Save runs before the payload is built, so whatever it stores is in place when
	// "saveData" is read below.
	User.Save(true);
	// id and name share the fixed key that OnLoadFromCloud also uses. The timestamp is local time
	// in 100-nanosecond ticks, and the data is the UTF-8 bytes of the stored string.
	var data = new CloudSaveData()
	{
		id = "Dustoff2SaveFile",
		name = "Dustoff2SaveFile",
		description = "Save Data",
		lastModifiedTimestamp = System.DateTime.Now.Ticks,
		data = Encoding.UTF8.GetBytes(PlayerPrefs.GetString("saveData")),
	};

	// The callback closes the wait popup and logs the result. Success needs no further step, while
	// failure shows an error dialog with the plugin's message and one OK button that does nothing
	// more.
	PluginManager.cloudSave.Save("Dustoff2SaveFile", data, saveResult => {

		CGame.popupLayer.CloseWaitGUI();
		Logger.Log("CloudSave saveresult: " + saveResult.success + " " + saveResult.error);
		if (saveResult.success)
		{
			
		}
		else
		{
			CGame.popupLayer.ShowDialogGUI(Localization.Localize("error"), saveResult.error, () =>
			{
				return;
			}, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.none);
			
		}
	});
}

public void OnLoadFromCloud(){

	CGame.popupLayer.ShowWaitGUI("cloudload");
	// Loads by the same fixed key that OnSaveToCloud writes.
	PluginManager.cloudSave.Load("Dustoff2SaveFile", loadResult => {

		CGame.popupLayer.CloseWaitGUI();
		Logger.Log("CloudSave loadresult: " + loadResult.Success + " " + loadResult.error);
		if (loadResult.Success)
		{
			// Null or empty cloud data is stored as the string "nodata" rather than an empty
			// value.
			string saveData = loadResult.data.data != null && loadResult.data.data.Length > 0 ? Encoding.UTF8.GetString(loadResult.data.data) : "nodata";
			// The downloaded string replaces "saveData" before User.Load(false) runs. The tutorial
			// is then marked as played, which the pause popup's OnMenu checks, and the result is
			// saved.
			PlayerPrefs.SetString("saveData", saveData);
			User.Load(false);
			PlayerPrefs.SetInt("TUTORIAL_PLAYED", 1);
			User.Save(true);
		}
		else
		{
			// On failure the plugin's error text is shown with a single OK button, and the local
			// "saveData" is left as it was.
			CGame.popupLayer.ShowDialogGUI(Localization.Localize("error"), loadResult.error, () =>
		    {
			    return;
		    }, null, Localization.Localize("OK"), string.Empty, DialogGUI.eDialogType.none);
			
		}
	});
}



}
