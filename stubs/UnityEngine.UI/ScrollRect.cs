// Stand-in for Unity UI's ScrollRect and GraphicRaycaster (not the engine itself): the scroll position is plain state;
// the raycaster hit-tests the Graphics under it against their screen-space rectangles.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public float scrollSensitivity = 1f;
        // 0 = left edge of the content in view, 1 = right edge; not clamped, as in Unity.
        public float horizontalNormalizedPosition;

        // Horizontal scrolling: the wheel's larger axis moves the content by that many pixels.
        public virtual void OnScroll(PointerEventData data)
        {
            Vector2 d = data.scrollDelta;
            float dx = Mathf.Abs(d.y) > Mathf.Abs(d.x) ? -d.y : d.x;
            float range = content ? content.sizeDelta.x - GetComponent<RectTransform>().sizeDelta.x : 0f;
            if (range > 0f)
                horizontalNormalizedPosition -= dx * scrollSensitivity / range;
        }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
        // Screen-space canvas: each active raycast-target Graphic is a rectangle of its size around its position;
        // the topmost (drawn last) comes first.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.enabled) continue;
                RectTransform rt = g.GetComponent<RectTransform>();
                Vector2 size = rt ? rt.sizeDelta : Vector2.zero;
                Vector3 p = g.transform.position;
                if (Mathf.Abs(eventData.position.x - p.x) <= size.x * 0.5f && Mathf.Abs(eventData.position.y - p.y) <= size.y * 0.5f)
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
