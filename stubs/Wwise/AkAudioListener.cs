// Stand-in for the Wwise AkAudioListener component (the game is not available here).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A listener. While enabled it is one of the default listeners that every emitter is heard by.
/// </summary>
public class AkAudioListener : MonoBehaviour
{
    public static readonly BaseListenerList DefaultListeners = new BaseListenerList();

    private void OnEnable()
    {
        if (!DefaultListeners.ListenerList.Contains(this)) DefaultListeners.ListenerList.Add(this);
    }

    private void OnDisable()
    {
        DefaultListeners.ListenerList.Remove(this);
    }

    public class BaseListenerList
    {
        public readonly List<AkAudioListener> ListenerList = new List<AkAudioListener>();
    }
}
