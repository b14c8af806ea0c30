/*
 * Event channel carrying a string, used for messages such as the cart's modal texts. Enabled
 * listeners register, and Raise hands the string to each one's Response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Canal de evento: avisa a los listeners activos
public class GameEventStringSO : ScriptableObject
{
    private readonly List<GameEventStringListener> listeners = new List<GameEventStringListener>();

    public void Raise(string value)
    {
        // Going backwards keeps the loop valid when a responding listener unregisters itself.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(value);
        }
    }

    public void RegisterListener(GameEventStringListener listener)
    {
        // Adds a listener only if it is not already present, so repeated OnEnable calls never
        // double its responses.
        if (!listeners.Contains(listener)) listeners.Add(listener);
    }

    public void UnregisterListener(GameEventStringListener listener)
    {
        listeners.Remove(listener);
    }
}

public class GameEventStringListener : MonoBehaviour
{
    public GameEventStringSO Event;
    public UnityEvent<string> Response = new UnityEvent<string>();

    private void OnEnable()
    {
        if (Event != null) Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        if (Event != null) Event.UnregisterListener(this);
    }

    public void OnEventRaised(string value)
    {
        Response.Invoke(value);
    }
}
