namespace DalnoNia
{
    internal static partial class Texte
    {
        /// <summary>
        /// The text of key k in the chosen language. An unknown key comes back as itself, so no
        /// caller sees an exception for a missing text.
        /// </summary>
        public static string Get(string k)
        {
            if (k == null || !T.TryGetValue(k, out string[] t)) return k ?? "";
            return t[Englisch ? 1 : 0];
        }
    }
}
