/*
 * One mission button on the map. Init shows its lock state, star requirement, completion marks,
 * the three earned stars read as bits of User.Missionrewards, and a dogtag sprite picked by found
 * count. For the item whose level equals User.ActLevel, Update blinks the marker between green and
 * white every half second of unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectMissionItemGUI : MonoBehaviour
{
    public Text lbl_id;
    public GameObject locked;
    public Text StarsNeeded;
    [Space(8)]
    public GameObject completed;
    public GameObject[] stars;
    public GameObject completedImage;

    public Mission mission;

    private Image marker;
	private float t = 0;
	
	public void Init(Mission m)
	{
        mission = m;

        completedImage = transform.Find("completed.Image").gameObject;
		// Unlocked when ActLevel is at least the mission level and the collected stars meet the
		// requirement; level 5 needs ActLevel 5 or more.
		bool unlocked = (User.ActLevel > m.Level-1) && !(User.CollectedStars < m.unlockCondition.stars);
		
        locked.SetActive(!unlocked);
		StarsNeeded.text = m.unlockCondition.stars.ToString();
		
		completed.SetActive((unlocked && User.Missionrewards[m.Level] > 0));
		
		// Bit 2 lights the first star, bit 1 the second and bit 4 the third; a reward value of 3
		// lights the first two.
		stars[0].SetActive(((User.Missionrewards[m.Level] & 2) == 2));
		stars[1].SetActive(((User.Missionrewards[m.Level] & 1) == 1));
		stars[2].SetActive(((User.Missionrewards[m.Level] & 4) == 4));
        
        completedImage.SetActive((unlocked && User.Missionrewards[m.Level] > 0));
        
        // The marker is looked up only for the current level, matching Update's guard, which skips
        // every other item.
        if (User.ActLevel == mission.Level)
             marker = transform.Find("marker").GetComponent<Image>();

        Transform tr = transform.Find("dogtag");
        if (tr)
        {
            var dogtagImage = tr.gameObject.GetComponent<Image>();
            dogtagImage.overrideSprite = CGame.menuLayer.p_SelectMissionGUI.dogTagSprites[User.GetFoundDogtags(mission.Level)];
        }
    }

    private void Update()
    {
        if (mission == null || User.ActLevel != mission.Level)
            return;

        t+= Time.unscaledDeltaTime;
        if (t >= 0.5f)
        {
            t = 0;
            marker.color = marker.color == Color.green ? Color.white : Color.green;
        }
        
        if(Time.frameCount%3==0 && lbl_id!=null)
            lbl_id.SetAllDirty();
    }
}
