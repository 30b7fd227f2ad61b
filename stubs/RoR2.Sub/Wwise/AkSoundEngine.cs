// Stand-in for the Wwise AkSoundEngine API (the game is not available here).
// Host record: AkSoundEngine.postedEvents lists the name of every event posted, in order, so a
// host program can print what would have been heard.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound engine. It is always initialized here; posting an event records it and returns a
/// new playing id, and a playing id stays active until it is stopped.
/// </summary>
public static class AkSoundEngine
{
    public static readonly List<string> postedEvents = new List<string>();

    private static readonly HashSet<uint> activePlayingIds = new HashSet<uint>();
    private static readonly Dictionary<(GameObject, GameObject), float> outputBusVolumes = new Dictionary<(GameObject, GameObject), float>();
    private static uint lastPlayingId;

    public static bool IsInitialized()
    {
        return true;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return 0;
        postedEvents.Add(in_pszEventName);
        uint playingId = ++lastPlayingId;
        activePlayingIds.Add(playingId);
        return playingId;
    }

    public static void StopPlayingID(uint in_playingID)
    {
        activePlayingIds.Remove(in_playingID);
    }

    /// <summary>Event and bus ids are the 32-bit FNV-1 hash of the lower-case name.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        if (in_pszString == null) return 0;
        uint hash = 2166136261;
        foreach (char c in in_pszString.ToLowerInvariant())
        {
            hash *= 16777619;
            hash ^= (byte)c;
        }
        return hash;
    }

    public static AKRESULT SetGameObjectOutputBusVolume(GameObject in_emitterID, GameObject in_listenerID, float in_fControlValue)
    {
        if (!in_emitterID || !in_listenerID) return AKRESULT.AK_Fail;
        outputBusVolumes[(in_emitterID, in_listenerID)] = in_fControlValue;
        return AKRESULT.AK_Success;
    }
}
