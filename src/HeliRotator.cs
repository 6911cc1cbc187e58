/*
 * Lets a pointer spin the helicopter outside a running mission: PointerDown freezes its rigidbody
 * and records its centre of mass and rotation, PointerDrag turns horizontal drag into a target
 * yaw, and Update eases toward it. PointerUp gives the body back to physics, which stops Update
 * acting.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeliRotator : MonoBehaviour
{
    Vector3 heliPos = Vector3.zero;
    Vector3 targetRot = Vector3.zero;
    float lerpTime;
    PointerEventData pData;

    public float RotateSpeed = 8f;


    void Start()
    {
    }
    
	void Update ()
	{
        if(CGame.gameManager.State != GameManager.eState.inprogress && CGame.gameManager.helicopter != null && CGame.gameManager.helicopter.rigidbody != null && CGame.gameManager.helicopter.rigidbody.isKinematic)
        {
            Transform heli = CGame.gameManager.helicopter.transform;
            Vector3 com = CGame.gameManager.helicopter.rigidbody.worldCenterOfMass;

            // Lifts the helicopter one unit per second until its centre of mass is 0.1 above its
            // height at press time or reaches 1.1.
            if(com.y < heliPos.y + 0.1f && com.y < 1.1f)
            {
                heli.position += new Vector3(0, Time.deltaTime, 0);
            }

            if(Mathf.Abs(pData.delta.x) >= 1f)
            {
                lerpTime = Mathf.Clamp01(lerpTime + Time.deltaTime);
                heli.rotation = Quaternion.Euler(Vector3.Lerp(heli.rotation.eulerAngles, targetRot, lerpTime));
            }
        }
	}

    public void PointerDown(BaseEventData data)
    {
        pData = (PointerEventData)data;
        CGame.gameManager.helicopter.rigidbody.isKinematic = true;
        heliPos = CGame.gameManager.helicopter.rigidbody.worldCenterOfMass;
        targetRot = CGame.gameManager.helicopter.transform.rotation.eulerAngles;
    }

    public void PointerUp(BaseEventData data)
    {
        CGame.gameManager.helicopter.rigidbody.isKinematic = false;
    }

    public void PointerDrag(BaseEventData data)
    {
        lerpTime = 0;
        // The yaw target is the current yaw minus drag times speed, so a 2-pixel drag at speed 8
        // aims 16 degrees lower. lerpTime restarts so Update eases in again.
        targetRot = CGame.gameManager.helicopter.transform.rotation.eulerAngles - new Vector3(0, pData.delta.x * RotateSpeed, 0);
    }
}
