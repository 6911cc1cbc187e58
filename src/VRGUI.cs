/*
 * Gaze-style UI input. CheckInput raycasts this object's GraphicRaycaster at the screen point one
 * unit in front of the main camera. For each hit, Click walks up the hierarchy to the first Button
 * or Toggle and selects it, and the loop stops at the first hit that resolves. While either
 * movement axis is non-zero, a second raycast with a scroll delta built from the axes is sent to
 * the first hit that has a ScrollRect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VRGUI : MonoBehaviour 
{
    public bool popupLayer;
    public bool hud;

    float height;
    bool init = true;
    /// <summary>
    /// This list and ped are reused across calls, and hits is cleared before each raycast, so
    /// results from earlier frames never carry over.
    /// </summary>
    private List<RaycastResult> hits = new List<RaycastResult>();
    PointerEventData ped = new PointerEventData(null);

    // Use this for initialization
    void Start () 
	{
		
	}

    void OnEnable()
    {
    }

    // Update is called once per frame
    void Update () 
	{
    }

    void CheckInput()
    {
        // Menu Select
        GraphicRaycaster gr = this.GetComponent<GraphicRaycaster>();
        hits.Clear();

        ped.position = Camera.main.WorldToScreenPoint(Camera.main.transform.position + Camera.main.transform.forward);
        ped.clickCount = 1;
        ped.clickTime = 1;

        gr.Raycast(ped, hits);
        for (int i = 0; i < hits.Count; i++)
        {
            if (Click(hits[i].gameObject, ped, Input.GetButtonUp("Fire1")))
                break;
        }

        // Menu Scroll
        if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
        {
            GraphicRaycaster graycaster = this.GetComponent<GraphicRaycaster>();
            List<RaycastResult> scrollHits = new List<RaycastResult>();

            PointerEventData ped2 = new PointerEventData(null);
            ped2.position = Camera.main.WorldToScreenPoint(Camera.main.transform.position + Camera.main.transform.forward);
            ped2.clickCount = 1;
            ped2.clickTime = 1;
            // Each axis is scaled by -250, so a vertical input of 0.5 gives a scroll delta of
            // -125.
            ped2.scrollDelta = new Vector3(Input.GetAxis("Horizontal") * -250, Input.GetAxis("Vertical") * -250);
            ped2.dragging = true;

            graycaster.Raycast(ped2, scrollHits);
            for (int i = 0; i < scrollHits.Count; i++)
            {
                if (Scroll(scrollHits[i].gameObject, ped2))
                    break;
            }
        }
    }

    bool Scroll(GameObject o, PointerEventData ped)
    {
        ScrollRect sr = o.GetComponent<ScrollRect>();
        if (sr)
        {
            sr.OnScroll(ped);
            return true;
        }
        return false;
    }

    bool Click(GameObject o, PointerEventData ped, bool click)
    {
        // Button is checked before Toggle, so an object that has both is handled as a button.
        Button btn = o.GetComponent<Button>();
        if (btn)
        {
            btn.Select();
            return true;
        }

        Toggle tgl = o.GetComponent<Toggle>();
        if (tgl)
        {
            tgl.Select();
            return true;
        }

        // A hit on a child graphic such as a label resolves to its parent control. The method
        // returns false only after reaching the root without finding either a Button or a Toggle.
        if (o.transform.parent)
            return Click(o.transform.parent.gameObject, ped, click);
        return false;
    }
}
