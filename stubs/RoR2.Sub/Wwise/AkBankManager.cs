// Stand-in for the Wwise AkBankManager (the game is not available here).
using System.Collections.Generic;

/// <summary>
/// Loads and unloads sound banks by name, counting references: a bank stays loaded until it
/// has been unloaded as many times as it was loaded.
/// </summary>
public static class AkBankManager
{
    private static readonly Dictionary<string, int> bankReferences = new Dictionary<string, int>();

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
