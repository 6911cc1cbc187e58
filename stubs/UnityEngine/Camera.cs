// Stand-in for the Unity engine's Camera (not the engine itself): a plain perspective model over the object's transform
// and the Screen size; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        public float aspect => (float)Screen.width / Screen.height;

        // The first enabled Camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam && cam.enabled && go.activeInHierarchy)
                        return cam;
                }
                return null;
            }
        }

        // Pixels from the bottom left; z is the depth along the camera's forward axis in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float z = Vector3.Dot(d, t.forward);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            float x = (Vector3.Dot(d, t.right) / (halfHeight * aspect) + 1f) * 0.5f * Screen.width;
            float y = (Vector3.Dot(d, t.up) / halfHeight + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, z);
        }
    }
}
