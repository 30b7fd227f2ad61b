// Stand-in for the game's RoR2.Language (the game is not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RoR2
{
    /// <summary>A language: the text for each string token.</summary>
    public class Language
    {
        private static Language current;

        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(string name)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>The language in use; English unless another is set.</summary>
        public static Language currentLanguage
        {
            get { return current ?? (current = new Language("en")); }
            set { current = value; }
        }

        /// <summary>The text of a token in the current language.</summary>
        public static string GetString(string token)
        {
            return currentLanguage.GetLocalizedStringByToken(token);
        }

        public void SetStringByToken(string token, string localizedString)
        {
            if (token != null) stringsByToken[token] = localizedString;
        }

        /// <summary>The text of the token, or the token itself when it has none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token)
        {
            if (token == null) return string.Empty;
            string text;
            return stringsByToken.TryGetValue(token, out text) ? text : token;
        }
    }
}
