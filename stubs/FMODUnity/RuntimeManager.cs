// Stand-in for the FMOD for Unity integration's RuntimeManager and RuntimeUtils (not FMOD itself): creates event
// instances of the stand-in sound device, which play nothing.
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(Vector3 position) =>
            new ATTRIBUTES_3D { position = position, forward = Vector3.forward, up = Vector3.up };

        public static ATTRIBUTES_3D To3DAttributes(GameObject go)
        {
            Transform t = go.transform;
            return new ATTRIBUTES_3D { position = t.position, forward = t.forward, up = t.up };
        }
    }

    public static class RuntimeManager
    {
        public static EventInstance CreateInstance(string path) => new EventInstance(path);

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(path);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }
    }
}
