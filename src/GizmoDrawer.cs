using UnityEngine;

public class GizmoDrawer : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// This needs a Collider on the same object. The box is the collider's world-space bounds.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        var bounds = GetComponent<Collider>().bounds;

        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
}
