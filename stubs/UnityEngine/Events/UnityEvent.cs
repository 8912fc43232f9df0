// Stand-in for Unity's UnityEvent: a list of listeners added at run time, called in order by Invoke. Run-time
// listeners are not serialized, so a copy made by Instantiate starts without them, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> listeners;

        internal List<Delegate> Listeners => listeners ??= new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        // Calls each listener present when the call starts; one that throws is logged (Frames.Errors) and the
        // rest still run.
        internal void Call(Action<Delegate> call)
        {
            foreach (Delegate d in Listeners.ToArray())
            {
                try
                {
                    call(d);
                }
                catch (Exception e)
                {
                    Frames.Report(e, null);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.Remove(call);

        public void Invoke() => Call(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);

        public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Listeners.Remove(call);

        public void Invoke(T0 arg0, T1 arg1) => Call(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
