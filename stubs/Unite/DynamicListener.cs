// Replacement for the Unite library's DynamicListener, written from its callers: actions that wait
// for a condition or for game time, run by a hidden MonoBehaviour that keeps over scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unite
{
    public class DynamicListener : MonoBehaviour
    {
        static DynamicListener instance;
        readonly List<Func<bool>> waiting = new List<Func<bool>>();

        static DynamicListener Instance
        {
            get
            {
                if (!instance || !instance.gameObject.activeInHierarchy)
                {
                    var go = new GameObject("[DynamicListener]");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<DynamicListener>();
                }
                return instance;
            }
        }

        /// <summary>Runs action once, on the first frame that condition holds; onWait runs on each frame before.</summary>
        public static void Await(Func<bool> condition, Action action, Action onWait = null, bool flag = false)
        {
            Instance.waiting.Add(() =>
            {
                if (!condition())
                {
                    onWait?.Invoke();
                    return false;
                }
                action();
                return true;
            });
        }

        /// <summary>Runs action once, after that many seconds of game time.</summary>
        public static void CallDelayed(float seconds, bool flag, Action action)
        {
            float due = Time.time + seconds;
            Await(() => Time.time >= due - 1e-5f, action, null, flag);
        }

        void Update()
        {
            foreach (Func<bool> entry in waiting.ToArray())
            {
                try
                {
                    if (entry()) waiting.Remove(entry);
                }
                catch (Exception e)
                {
                    waiting.Remove(entry);
                    Debug.LogException(e);
                }
            }
        }
    }
}
