namespace DalnoNia
{
    internal static partial class Texte
    {
        /// <summary>
        /// The text of key k in the chosen language. An unknown key comes back as itself, so no
        /// caller sees an exception for a missing text.
        /// </summary>
        public static string Get(string k) => Get(k, Englisch);

        /// <summary>The text of key k in the given language, whatever language the program shows.</summary>
        public static string Get(string k, bool englisch)
        {
            if (k == null || !T.TryGetValue(k, out string[] t)) return k ?? "";
            return t[englisch ? 1 : 0];
        }
    }
}
