// Stand-in for Unity's Behaviour: a component that can be enabled or disabled. It carries the life cycle
// (Awake, OnEnable, OnDisable, OnDestroy) that the stand-in's frame loop and GameObject drive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool awoken;
        internal bool started;
        private bool dying;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (!awoken || destroyed || gameObjectRef == null || !gameObjectRef.activeInHierarchy)
                    return;
                Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => !destroyed && isEnabled && awoken && gameObjectRef != null && gameObjectRef.activeInHierarchy;

        // Awake once (when the game object is first active), then OnEnable if enabled.
        internal void Awaken()
        {
            if (awoken || destroyed)
                return;
            awoken = true;
            if (this is MonoBehaviour mono)
                MonoBehaviour.Register(mono);
            Messages.Send(this, "Awake");
            if (isEnabled && !destroyed && gameObjectRef.activeInHierarchy)
                Messages.Send(this, "OnEnable");
        }

        // The behaviour is being destroyed: OnDisable if it was running, then OnDestroy if it had woken.
        internal void Dying(bool wasActive)
        {
            if (destroyed || dying)
                return;
            dying = true;
            if (awoken && wasActive && isEnabled)
                Messages.Send(this, "OnDisable");
            if (awoken)
                Messages.Send(this, "OnDestroy");
            if (this is MonoBehaviour mono)
                MonoBehaviour.Unregister(mono);
        }

        // Runs a change of activity (SetActive, SetParent) and sends Awake/OnEnable/OnDisable to the behaviours
        // whose state it changed.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var before = new List<(Behaviour behaviour, bool running)>();
            foreach (GameObject go in root.Walk(true))
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b)
                        before.Add((b, b.awoken && b.isEnabled && go.activeInHierarchy));
            change();
            foreach (var (b, running) in before)
            {
                if (b.destroyed)
                    continue;
                bool active = b.gameObjectRef.activeInHierarchy;
                if (!b.awoken)
                {
                    if (active)
                        b.Awaken();
                    continue;
                }
                bool now = b.isEnabled && active;
                if (now && !running)
                    Messages.Send(b, "OnEnable");
                else if (!now && running)
                    Messages.Send(b, "OnDisable");
            }
        }
    }
}
