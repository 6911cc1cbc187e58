// Stand-in for the Unity engine's LayerMask (not the engine itself): a layer bit mask with a fixed layer-name table
// (Unity's built-in layers plus the game's: Player = 8, Ground = 9, DynamicEnemy = 10).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            names[8] = "Player"; names[9] = "Ground"; names[10] = "DynamicEnemy";
        }

        int mask;

        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };

        public static int NameToLayer(string name) => System.Array.IndexOf(names, name);

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
