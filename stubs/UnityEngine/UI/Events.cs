// Stand-in for the Unity engine (not the engine): UnityAction delegates and UnityEvent, runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // Listeners run in the order they were added, on a copy of the list taken when Invoke starts. As in the
    // engine, a listener whose target is a destroyed Object is skipped. An exception from a listener is logged
    // and the remaining listeners still run.
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        internal int RuntimeListenerCount => calls.Count;
        /// <summary>
        /// This is always 0 in this stub, which keeps only listeners added at runtime. Unity counts
        /// the listeners saved with the event.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public void RemoveAllListeners() => calls.Clear();
        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));
        protected Delegate[] PrepareInvoke() => calls.ToArray();
        protected static bool AllowInvoke(Delegate call) => !(call.Target is Object o) || o != null;
        protected static void Report(Exception e) => Debug.LogException(e);
        public override string ToString() => $"{base.ToString()} ({calls.Count} listeners)";
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (Delegate d in PrepareInvoke())
                if (AllowInvoke(d)) try { ((UnityAction)d)(); } catch (Exception e) { Report(e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in PrepareInvoke())
                if (AllowInvoke(d)) try { ((UnityAction<T0>)d)(arg0); } catch (Exception e) { Report(e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in PrepareInvoke())
                if (AllowInvoke(d)) try { ((UnityAction<T0, T1>)d)(arg0, arg1); } catch (Exception e) { Report(e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in PrepareInvoke())
                if (AllowInvoke(d)) try { ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); } catch (Exception e) { Report(e); }
        }
    }
}
