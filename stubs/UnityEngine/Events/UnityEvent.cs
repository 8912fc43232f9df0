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

        public void Invoke() => Call(d => ((UnityAction)d)());
    }
}
