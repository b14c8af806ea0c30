/*
 * Event channel carrying two ints. Listener components register while enabled and unregister when
 * disabled, and Raise passes both values to each registered listener's Response UnityEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Canal de evento: avisa a los listeners activos
public class GameEventIntIntSO : ScriptableObject
{
    private readonly List<GameEventIntIntListener> listeners = new List<GameEventIntIntListener>();

    public void Raise(int value1, int value2)
    {
        // Walks backwards, so a listener that unregisters itself while responding doesn't shift
        // the ones still waiting to be called.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(value1, value2);
        }
    }

    public void RegisterListener(GameEventIntIntListener listener)
    {
        // A listener that is already registered is ignored, so each Raise calls it only once.
        if (!listeners.Contains(listener)) listeners.Add(listener);
    }

    public void UnregisterListener(GameEventIntIntListener listener)
    {
        listeners.Remove(listener);
    }
}

public class GameEventIntIntListener : MonoBehaviour
{
    public GameEventIntIntSO Event;
    public UnityEvent<int, int> Response = new UnityEvent<int, int>();

    private void OnEnable()
    {
        if (Event != null) Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        if (Event != null) Event.UnregisterListener(this);
    }

    public void OnEventRaised(int value1, int value2)
    {
        Response.Invoke(value1, value2);
    }
}
