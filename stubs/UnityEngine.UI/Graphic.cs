// Stand-in for Unity UI's Graphic, Text and Image (not the engine itself): they hold what a screen would show; nothing
// is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        // Marks the layout and mesh for a rebuild; with nothing drawn there is nothing to rebuild.
        public virtual void SetAllDirty() { }
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public TextAnchor alignment = TextAnchor.UpperLeft;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] Sprite m_OverrideSprite;

        // What the image shows: the override when one is set, else the sprite.
        public Sprite overrideSprite { get => m_OverrideSprite ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
    }
}
