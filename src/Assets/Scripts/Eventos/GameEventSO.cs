/*
 * Event channel with no payload. Listener components subscribe while enabled, and Raise invokes
 * every subscribed Response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Canal de evento: avisa a los listeners activos
public class GameEventSO : ScriptableObject
{
    private readonly List<GameEventListener> listeners = new List<GameEventListener>();

    public void Raise()
    {
        // Reverse order lets a listener unregister itself mid-loop without the remaining indices
        // shifting.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised();
        }
    }

    public void RegisterListener(GameEventListener listener)
    {
        // Duplicate registrations are ignored, so each listener runs once per Raise.
        if (!listeners.Contains(listener)) listeners.Add(listener);
    }

    public void UnregisterListener(GameEventListener listener)
    {
        listeners.Remove(listener);
    }
}

public class GameEventListener : MonoBehaviour
{
    public GameEventSO Event;
    public UnityEvent Response = new UnityEvent();

    private void OnEnable()
    {
        if (Event != null) Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        if (Event != null) Event.UnregisterListener(this);
    }

    public void OnEventRaised()
    {
        Response.Invoke();
    }
}
