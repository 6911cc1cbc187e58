// Stand-in for the Unity engine's MonoBehaviour (not the engine itself): the game scripts' base. The engine loop
// (Engine.cs) calls its messages by name; this holds coroutines and Invoke.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool engAwoken, engAwaking, engOn, engStarted;

        /// <summary>Runs at once up to its first yield; refused (null) on an inactive object, as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Engine.Log($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return Begin((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Engine.Log($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            Engine.routines.Add(c);
            c.Step();
            return c;
        }

        /// <summary>Stops the coroutine started with this very enumerator (a new enumerator matches nothing).</summary>
        public void StopCoroutine(IEnumerator routine) => Engine.routines.ForEach(c => { if (c.owner == this && c.routine == routine) c.Stop(); });
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(string methodName) => Engine.routines.ForEach(c => { if (c.owner == this && c.methodName == methodName) c.Stop(); });
        public void StopAllCoroutines() => Engine.routines.ForEach(c => { if (c.owner == this) c.Stop(); });

        // Invoke: the method (no parameters, any access) runs after `time` seconds of scaled time, even when disabled.
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.timeD + time, repeat = repeatRate });
        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
    }
}
