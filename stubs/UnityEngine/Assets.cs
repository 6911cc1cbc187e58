// Stand-in for the Unity engine's asset types Shader, Material, Texture, Font, Sprite, AnimationClip and the enums
// TextAnchor and FilterMode (not the engine itself): state holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

        public static int globalMaximumLOD = int.MaxValue;

        // Every shader is part of the build here: the first Find of a name makes it, later ones return the same shader.
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out int id))
                propertyIds[name] = id = propertyIds.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public int renderQueue = 2000;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public class Font : Object
    {
        // A font asset always comes with its material and glyph texture.
        public Material material = new Material { mainTexture = new Texture() };
    }

    public class Sprite : Object { }

    public class AnimationClip : Object { }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }
}
