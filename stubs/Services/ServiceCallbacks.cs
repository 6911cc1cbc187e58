// Stand-in for the plug-ins' native-to-game callback object (not a real SDK part): the services below answer
// asynchronously, as real store/ads/sign-in/cloud SDKs do, by queuing their answers here; they run in the next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    public class ServiceCallbacks : MonoBehaviour
    {
        static ServiceCallbacks instance;
        static readonly Queue<Action> pending = new Queue<Action>();

        public static void Post(Action answer)
        {
            if (instance == null)
            {
                pending.Clear(); // answers meant for a torn-down game are dropped with it
                GameObject go = new GameObject("ServiceCallbacks");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<ServiceCallbacks>();
            }
            pending.Enqueue(answer);
        }

        void Update()
        {
            for (int n = pending.Count; n > 0; n--)
            {
                pending.Dequeue()();
            }
        }
    }
}
