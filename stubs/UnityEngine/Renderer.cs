// Stand-in for the Unity engine's Renderer, MeshRenderer and LineRenderer (not the engine itself): state holders, nothing
// is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetVertexCount(int count) => positionCount = count;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
            else
                positions[index] = position;
        }
    }
}
