// Stand-in for the Wwise AkSoundEngine API (the game is not available here).
// Host record: AkSoundEngine.postedEvents lists every event posted, in order, so a host program
// can print what would have been heard: "<event> (<bank>[, gain <g>])" for an event that plays
// (with the output bus gain set for its emitter), "<event> (not played: bank <bank> not loaded)"
// or "<event> (not played: in no bank)" for one that does not, and "stop <event>" when a playing
// event is stopped.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound engine. It is always initialized here; posting an event of a loaded bank records it
/// and returns a new playing id, which stays active until it is stopped; an event of no loaded
/// bank does not play (playing id 0).
/// </summary>
public static class AkSoundEngine
{
    public static readonly List<string> postedEvents = new List<string>();

    private static readonly Dictionary<uint, string> activePlayingIds = new Dictionary<uint, string>();
    private static readonly Dictionary<(GameObject, GameObject), float> outputBusVolumes = new Dictionary<(GameObject, GameObject), float>();
    private static uint lastPlayingId;

    public static bool IsInitialized()
    {
        return true;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return 0;
        string bank = AkBankManager.BankOf(in_pszEventName);
        if (!AkBankManager.IsLoaded(bank))
        {
            postedEvents.Add(in_pszEventName + " (not played: " + (bank == null ? "in no bank)" : "bank " + bank + " not loaded)"));
            return 0;
        }
        string gain = "";
        foreach (var volume in outputBusVolumes)
            if (volume.Key.Item1 == in_gameObjectID) { gain = ", gain " + volume.Value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture); break; }
        postedEvents.Add(in_pszEventName + " (" + bank + gain + ")");
        uint playingId = ++lastPlayingId;
        activePlayingIds[playingId] = in_pszEventName;
        return playingId;
    }

    public static void StopPlayingID(uint in_playingID)
    {
        if (activePlayingIds.Remove(in_playingID, out string eventName)) postedEvents.Add("stop " + eventName);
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
