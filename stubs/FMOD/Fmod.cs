// Stand-in for the FMOD Studio sound device's API (not FMOD itself): event instances keep their state (playback,
// paused, parameter values, 3D attributes) and play nothing. A released instance stays usable until it is stopped.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct ATTRIBUTES_3D
    {
        public Vector3 position, velocity, forward, up;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public class ParameterInstance
    {
        float value;

        public RESULT setValue(float value) { this.value = value; return RESULT.OK; }
    }

    public class EventInstance
    {
        readonly Dictionary<string, ParameterInstance> parameters = new Dictionary<string, ParameterInstance>();
        PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        ATTRIBUTES_3D attributes;
        bool paused, released;

        public EventInstance(string path) { this.path = path; }

        // The event path it was created from.
        public string path { get; }

        // FMOD frees a released instance once it has stopped; its handle is then invalid.
        public bool isValid() => !(released && state == PLAYBACK_STATE.STOPPED);

        RESULT Do(System.Action change)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            change?.Invoke();
            return RESULT.OK;
        }

        public RESULT start() => Do(() => state = PLAYBACK_STATE.PLAYING);
        public RESULT stop(STOP_MODE mode) => Do(() => state = PLAYBACK_STATE.STOPPED);
        public RESULT release() => Do(() => released = true);
        public RESULT setPaused(bool paused) => Do(() => this.paused = paused);
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(() => this.attributes = attributes);

        public RESULT getPaused(out bool paused)
        {
            paused = this.paused;
            return Do(null);
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = this.state;
            return Do(null);
        }

        // The events' parameters are not known here, so every name is taken as one of the event's parameters.
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = null;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!parameters.TryGetValue(name, out instance))
                parameters[name] = instance = new ParameterInstance();
            return RESULT.OK;
        }
    }
}
