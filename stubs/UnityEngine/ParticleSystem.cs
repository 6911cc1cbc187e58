// Stand-in for the Unity engine's ParticleSystem (not the engine itself): keeps its settings and its playing state,
// emits nothing. The modules are views onto the system, as in Unity.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public float startSize = 1f;
        public float startSpeed = 5f;
        public Color startColor = Color.white;

        [NonSerialized] bool? playing;

        public bool isPlaying => playing ?? playOnAwake;
        public bool isStopped => !isPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        // Like Unity, Play and Stop reach the child systems too.
        public void Play() { foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = true; }
        public void Stop() { foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = false; }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.enableEmission; set => system.enableEmission = value; }
        }
    }
}
