// Stand-in for Unity's UnityEngine.Events: runtime listeners only (no persistent calls).
// A request started while an event is dispatched finishes after the dispatch, as its answer would in Unity.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> llamadas = new List<UnityAction>();
        public void AddListener(UnityAction call) => llamadas.Add(call);
        public void RemoveListener(UnityAction call) => llamadas.RemoveAll(x => x.Equals(call));

        public void Invoke()
        {
            EngineHost.Activando(() => { foreach (var c in llamadas.ToArray()) c(); });
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> llamadas = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => llamadas.Add(call);
        public void RemoveListener(UnityAction<T0> call) => llamadas.RemoveAll(x => x.Equals(call));

        public void Invoke(T0 arg0)
        {
            EngineHost.Activando(() => { foreach (var c in llamadas.ToArray()) c(arg0); });
        }
    }

    /// <summary>
    /// Has no RemoveListener, unlike Unity's UnityEvent&lt;T0, T1&gt;.
    /// </summary>
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> llamadas = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => llamadas.Add(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            EngineHost.Activando(() => { foreach (var c in llamadas.ToArray()) c(arg0, arg1); });
        }
    }
}
