/*
 * Fills the mission briefing popup for one level: title, description, reward, time limit,
 * checkpoint count, a mode photo and icons, then starts the mission on request. Init must run
 * before OnStart, since OnStart does nothing until a mission has been loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionDetailsGUI : GUILayer
{
	public Text Title;
	public Text Description;
	public Text Type;
    public Text RewardText;

    [Space(8)]
    public GameObject BunkerIcon;
	public GameObject JeepIcon;
	public GameObject TankIcon;
	public GameObject BoatIcon;
	public GameObject ArtilleryIcon;
	[Space(8)]
	public GameObject TransportPreferredIcon;
	public GameObject AttackPreferredIcon;
	[Space(8)]
	public Text timeLimit;
	public Text CheckpointAmmount;
	public Text RewardAmmount;
	[Space(8)]
	public Image Photo;
	public Text TargetCount;
	public Sprite[] photos;

	private Mission mission;



    [Space(8)]
    public GameObject icon_soldier;
    public GameObject icon_cargo;
    public GameObject icon_enemy;
    public GameObject icon_convoy;

    public void Init( int level )
	{
		mission = GameSettings.GetMission(level);

		// A level counts as a replay when ActLevel is past it, and replays show the replay reward
		// label and amount.
		RewardText.text = Localization.Localize(User.ActLevel > mission.Level ? "REPLAY_REWARD" : "REWARD");
        if (mission.Level != 1)
		{
			// Level 1 is the tutorial, so the mission shown as N is level N+1, and its description
			// key uses the same shifted number.
			Title.text = string.Format(Localization.Localize("MISSION_TITLE"), mission.Level - 1);
		}
		else
		{
		    Title.text = Localization.Localize("TUTORIAL");
        }
		Description.text = Localization.Localize("MISSION_" + (mission.Level - 1));
		Type.text = mission.Mode.ToString();

        icon_soldier.SetActive(false);
        icon_cargo.SetActive(false);
        icon_enemy.SetActive(false);
        icon_convoy.SetActive(false);

        // Maps each mode to a photo index and an objective icon. Unlisted modes use photos[4], so
        // the array needs at least eight sprites.
        switch (mission.Mode)
        {
            case Mission.eMissionMode.Build:
                Photo.sprite = photos[0];
                icon_cargo.SetActive(true);
                break;
            case Mission.eMissionMode.Cargo:
                Photo.sprite = photos[1];
                icon_cargo.SetActive(true);
                break;
            case Mission.eMissionMode.Soldier:
            case Mission.eMissionMode.Deploy:
                Photo.sprite = photos[2];
                icon_soldier.SetActive(true);
                break;
            case Mission.eMissionMode.DeployFastRope:
                Photo.sprite = photos[6];
                icon_soldier.SetActive(true);
                break;
            case Mission.eMissionMode.CloseAirSupport:
                icon_convoy.SetActive(true);
                Photo.sprite = photos[7];
                break;
            case Mission.eMissionMode.Convoj:
            case Mission.eMissionMode.AttackSupply:
                Photo.sprite = photos[5];
                icon_enemy.SetActive(true);

                break;
            case Mission.eMissionMode.Escort:
                Photo.sprite = photos[3];
                icon_convoy.SetActive(true);

                break;
            default:
                Photo.sprite = photos[4];
                icon_enemy.SetActive(true);
                break;

        }

        if (TargetCount != null)
        {
            TargetCount.text = "x" + mission.targetCount;

        }

        int min = (int)mission.TimeLimit / 60;
		int sec = (int)mission.TimeLimit % 60;
		timeLimit.text = string.Format("{0:00}:{1:00}", min, sec);
		CheckpointAmmount.text = mission.Checkpoints.ToString();
		// On a replay, the reward is RewardComplete times MissionRewardMultiplier, rounded up,
		// then doubled if the double-reward purchase exists. For example, 100 × 0.5 with the
		// purchase gives 100. A first play shows RewardComplete, doubled only by the purchase.
		RewardAmmount.text = User.ActLevel > mission.Level ? Mathf.CeilToInt((mission.RewardComplete * CGame.Instance.MissionRewardMultiplier) * (User.HasIAP_doublereward ? 2 : 1)).ToString() : (mission.RewardComplete * (User.HasIAP_doublereward ? 2 : 1)).ToString();

		switch (mission.Mode)
		{
			case Mission.eMissionMode.Soldier:
			case Mission.eMissionMode.Cargo:
            case Mission.eMissionMode.Convoj:
            case Mission.eMissionMode.Deploy:
            case Mission.eMissionMode.Build:
            case Mission.eMissionMode.DeployFastRope:
               
                TransportPreferredIcon.SetActive(true);
                AttackPreferredIcon.SetActive(false);
                break;
            default:
				TransportPreferredIcon.SetActive(false);
				AttackPreferredIcon.SetActive(true);
                break;
		}

        if (mission.Level == 1)
        {
            // The tutorial hides the reward and time rows, which are found by full scene path;
            // renaming the popup layer or its folders breaks this lookup.
            GameObject reward = GameObject.Find("PopupLayer(Clone)/MissionDetailsGUI(Clone)/Folder/Reward");
            reward.SetActive(false);

            GameObject time = GameObject.Find("PopupLayer(Clone)/MissionDetailsGUI(Clone)/Folder/Time");
            time.SetActive(false);
        }

        InitOkButtons(null, () => OnBack());
    }


	public void OnBack()
	{
		SoundManager.Instance.PlayGUIBack();
		CGame.popupLayer.CloseMissionDetailsGUI();
	}

	public void OnStart()
	{
        if (mission != null)
        {
            SoundManager.Instance.PlayGUITap();
            CGame.popupLayer.ShowLoadingGUI();

            // The level change runs 0.1 s after the loading screen is shown.
            Util.CallWithDelay(() => CGame.Instance.ChangeApplicationLevel(mission.AppLevel), 0.1f);
        }
	}
}
