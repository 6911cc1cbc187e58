/*
 * Holds at most one instance each of the main menu, the mission selection and the start game
 * screen. Each screen is instantiated from its prefab field as a child of this object and placed
 * at the local origin. Every Show method calls the matching Close first, so calling Show again
 * replaces the screen instead of stacking a second one. Close destroys the instance and clears the
 * reference. Init runs only after parenting, so the screen is already under this layer when it
 * sets itself up.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu layer. Manages menus
/// </summary>
public class MenuLayer : MonoBehaviour
{
    public MainMenuGUI p_MainMenuGUI;
    public SelectMissionGUI p_SelectMissionGUI;
    public StartGameGUI p_StartGameGUI;
    
    private MainMenuGUI mainMenuGUI;
    private GraphicRaycaster guiRay;
    private SelectMissionGUI selectMissionGUI;
    private StartGameGUI startGameGUI;

    #region MainMenu

    public void ShowMainMenuGUI()
    {
        // Destroy takes effect at the end of the frame, so the old menu still exists this frame
        // next to the new one.
        CloseMainMenuGUI();
        mainMenuGUI = Instantiate(p_MainMenuGUI);
        mainMenuGUI.transform.SetParent(transform);
        mainMenuGUI.transform.localPosition = new Vector3(0, 0, 0);
        mainMenuGUI.Init();

        SetVRLayer();
    }

    void SetVRLayer()
    {
    }


    public void EnableMainMenu(bool enable)
    {
        if (mainMenuGUI != null)
        {
            mainMenuGUI.gameObject.SetActive(enable);
        }
    }

    public void CloseMainMenuGUI()
    {
        if (mainMenuGUI != null)
        {
            Destroy(mainMenuGUI.gameObject);
        }
        // The reference is cleared even when it was already null. Unity's null check also treats a
        // destroyed object as null.
        mainMenuGUI = null;
    }

    #endregion


    #region SelectMission
    public void ShowSelectMissionGUI()
    {
        CloseSelectMissionGUI();
        selectMissionGUI = Instantiate(p_SelectMissionGUI);
        selectMissionGUI.transform.SetParent(transform);
        selectMissionGUI.transform.localPosition = new Vector3(0, 0, 0);
        selectMissionGUI.Init();
    }

    public void CloseSelectMissionGUI()
    {
        if (selectMissionGUI != null)
        {
            Destroy(selectMissionGUI.gameObject);
        }
        selectMissionGUI = null;
    }
    #endregion

    #region StartGame

    public StartGameGUI StartGameGUI { get { return startGameGUI; } }

    public void ShowStartGameGUI()
    {
        CloseStartGameGUI();
        startGameGUI = Instantiate(p_StartGameGUI);
        // Passing false keeps the prefab's local layout under the new parent. The other two
        // screens use the default, which keeps their world position.
        startGameGUI.transform.SetParent(transform,false);
        startGameGUI.transform.localPosition = new Vector3(0, 0, 0);
        startGameGUI.Init();
        SetVRLayer();
    }

    public void StartGameGUI_Refresh()
    {
    }

    public void CloseStartGameGUI()
    {
        if (startGameGUI != null)
        {
            Destroy(startGameGUI.gameObject);
        }
        startGameGUI = null;

        // Closing the start screen also closes the popup layer's wait popup.
        CGame.popupLayer.CloseWaitGUI();
    }
    #endregion

}
