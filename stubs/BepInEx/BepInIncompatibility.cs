// Stand-in for BepInEx.BepInIncompatibility (the BepInEx loader is not available here).
using System;

namespace BepInEx
{
    /// <summary>
    /// Names a plug-in, by GUID, that must not be loaded together with the marked one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility : Attribute
    {
        public BepInIncompatibility(string IncompatibilityGUID)
        {
        }
    }
}
