// Stand-in for the engine's UnityEvent, UnityEvent<T> and UnityAction: lists of runtime listeners called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            lock (m_Listeners)
                m_Listeners.Add(call);
        }

        // Calls the listeners present when Invoke starts, in the order they were added.
        public void Invoke()
        {
            UnityAction[] calls;
            lock (m_Listeners)
                calls = m_Listeners.ToArray();
            foreach (UnityAction call in calls)
                call?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            lock (m_Listeners)
                m_Listeners.Add(call);
        }

        // Calls the listeners present when Invoke starts, in the order they were added.
        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] calls;
            lock (m_Listeners)
                calls = m_Listeners.ToArray();
            foreach (UnityAction<T0> call in calls)
                call?.Invoke(arg0);
        }
    }
}
