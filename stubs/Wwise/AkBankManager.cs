// Stand-in for the Wwise AkBankManager (the game is not available here).
using System.Collections.Generic;

/// <summary>
/// Loads and unloads sound banks by name, counting references: a bank stays loaded until it
/// has been unloaded as many times as it was loaded. Host entry: the game's content declares
/// which events each of its bank files holds (DeclareBank); an event plays only while its bank
/// is loaded.
/// </summary>
public static class AkBankManager
{
    private static readonly Dictionary<string, int> bankReferences = new Dictionary<string, int>();
    private static readonly Dictionary<string, string> eventBanks = new Dictionary<string, string>();

    public static void DeclareBank(string name, params string[] events)
    {
        foreach (string e in events) eventBanks[e] = name;
    }

    /// <summary>The bank holding the event, or null.</summary>
    internal static string BankOf(string eventName) => eventName != null && eventBanks.TryGetValue(eventName, out string bank) ? bank : null;

    internal static bool IsLoaded(string name) => name != null && bankReferences.ContainsKey(name);

    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        if (string.IsNullOrEmpty(name)) return;
        bankReferences.TryGetValue(name, out int count);
        bankReferences[name] = count + 1;
    }

    public static void UnloadBank(string name)
    {
        if (name == null || !bankReferences.TryGetValue(name, out int count)) return;
        if (count <= 1) bankReferences.Remove(name);
        else bankReferences[name] = count - 1;
    }
}
