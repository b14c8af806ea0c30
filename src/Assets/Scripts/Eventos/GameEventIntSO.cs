/*
 * Event channel carrying one int. Enabled listener components register with it, and Raise forwards
 * the value to each listener's Response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Canal de evento: avisa a los listeners activos
public class GameEventIntSO : ScriptableObject
{
    private readonly List<GameEventIntListener> listeners = new List<GameEventIntListener>();

    public void Raise(int value)
    {
        // Iterates from the end, so a listener removing itself during its response doesn't make
        // the loop skip another one.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(value);
        }
    }

    public void RegisterListener(GameEventIntListener listener)
    {
        if (!listeners.Contains(listener)) listeners.Add(listener);
    }

    public void UnregisterListener(GameEventIntListener listener)
    {
        listeners.Remove(listener);
    }
}

public class GameEventIntListener : MonoBehaviour
{
    public GameEventIntSO Event;
    public UnityEvent<int> Response = new UnityEvent<int>();

    private void OnEnable()
    {
        // Registers only when an Event asset is assigned; a null Event leaves this listener
        // silent.
        if (Event != null) Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        if (Event != null) Event.UnregisterListener(this);
    }

    public void OnEventRaised(int value)
    {
        Response.Invoke(value);
    }
}
