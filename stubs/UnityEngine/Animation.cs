// Stand-in for the Unity engine's legacy Animation (+AnimationState) and the Animator (not the engine itself): they keep
// which clip plays and the parameters set; nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public float time;
        public bool enabled;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        // Names of the further clips the object holds (the host adds them with AddClip).
        [SerializeField] List<string> clipNames = new List<string>();
        [NonSerialized] Dictionary<string, AnimationState> states;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new Dictionary<string, AnimationState>();
                    if (clip) states[clip.name] = new AnimationState { name = clip.name };
                    foreach (string n in clipNames) states[n] = new AnimationState { name = n };
                }
                return states;
            }
        }

        public AnimationState this[string name] => States.TryGetValue(name, out AnimationState s) ? s : null;

        /// <summary>
        /// Only the name becomes a state; the clip is ignored here, unlike Unity, which plays it
        /// under newName.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            clipNames.Add(newName);
            if (states != null) states[newName] = new AnimationState { name = newName };
        }

        public bool Play() => clip && Play(clip.name);

        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null)
            {
                Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in States.Values) s.enabled = false;
            target.enabled = true;
            target.time = 0f;
            return true;
        }

        /// <summary>
        /// Switches at once here; Unity fades over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, bool> bools;
        [NonSerialized] HashSet<string> triggers;

        public string currentState { get; private set; }

        public void SetBool(string name, bool value) => (bools ??= new Dictionary<string, bool>())[name] = value;
        /// <summary>
        /// Triggers are never cleared here; Unity resets one when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => (triggers ??= new HashSet<string>()).Add(name);
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => currentState = stateName;
    }
}
