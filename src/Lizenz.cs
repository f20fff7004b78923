/*
 * Decides the program's licence state from a local JSON data file, a registry key under the
 * current user and signed answers from the shop server. Zustand reads the file and derives the
 * remaining trial days, which also persists the trial start. It then checks, in this order, the
 * master flag, a stored signed answer and its age, and the trial. Aktivieren and Nachpruefen post
 * to the server through Anfrage, verify the returned payload with UnterschriftGueltig, and write
 * token, payload, signature and check time back to the file. Lesen, Schreiben, RegLesen and
 * RegSchreiben swallow errors, so a missing or broken store behaves like an empty one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace DalnoNia
{
    /// <summary>
    /// Lizenzprüfung gegen den Shop-Server.
    ///
    ///   • <b>dalnonia</b> ist der Produktschlüssel, der bei jeder Anfrage mitgeht.
    ///   • Die Shop-Antwort trägt eine <b>RSA-Unterschrift</b> (PKCS#1, SHA-256), die mit dem hier
    ///     hinterlegten öffentlichen Schlüssel geprüft wird. Eine Antwort muss zusätzlich auf
    ///     diesen <b>Token</b> passen und auf <b>diesen Rechner</b> gehen.
    ///   • <b>7 Tage</b> Test ab dem frühesten Testbeginn aus Datendatei und Registrierung;
    ///     der ermittelte Beginn wird in beide Quellen zurückgeschrieben.
    ///   • Eine gültige Prüfung zählt <b>14 Tage</b>; danach ist eine Nachprüfung fällig.
    /// </summary>
    internal static class Lizenz
    {
        /// <summary>
        /// Sent as "produkt" in the body of every server request made in this class.
        /// </summary>
        public const string PRODUKT = "dalnonia";
        /// <summary>
        /// Host accepted by EigeneAdresse and when following redirects; Anfrage's default host is a
        /// separate literal with the same value.
        /// </summary>
        public const string SERVER = "lizenz-shop.example";
        /// <summary>
        /// Trial length, and also the upper clamp in TestTageUebrig, so a start date in the future
        /// never yields more than this many days.
        /// </summary>
        public const int TESTTAGE = 7;
        /// <summary>
        /// Days after geprueftAm during which a verified answer still counts as licensed; Zustand
        /// compares with &lt;=, so exactly 14.0 days still passes.
        /// </summary>
        const int KARENZ_TAGE = 14;
        public const string PREIS = "29,99 €";
        public const string KAUF_URL = "https://lizenz-shop.example/product/dalnonia/";
        public const string FEEDBACK_URL = "https://lizenz-shop.example/dalnonia-feedback/";

        // SHA-256 (hex, klein) des Master-Schlüssels.
        const string MASTER_HASH = "<MASTER_HASH>";

        // Öffentlicher Schlüssel des Lizenzservers als SubjectPublicKeyInfo-DER, Base64.
        const string SERVER_SCHLUESSEL =
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzWaCDPOVv866BzQNHDbOGahx1TBNb5w62mkbuWKedw7M5JfKOFwmO2otydehKQm71+mjmvng3JXjxICDmmNw6gHkPxe7dzFtFadekJK1ISGmfD1fLefKig1H2KLr6nfB7T1uyBPJLUJa1B37fbP+RsHLcAVlqj2FScPjTlFE2+yYflxgVtZoSaFK2yxEG1MPuSqT/ikj+WXcPNZ5BKWBlmDXSJMo5KO/mNR0OOyjgbHun3J23v4Brjb2IOoqIoQDJjt/lNJfNRUUTFKGkHA0qpPdNI7fCDjQ8Gg+lt1RYu64Tr7Umy5y4uT/LmXps4ZGXpiGB6aT7/jSNKk8dpsTdQIDAQAB";

        /// <summary>
        /// When the test environment variable is set, each distinct value gets its own subkey named
        /// by the hex form of its string hash, so test runs keep their trial start apart from the
        /// normal key.
        /// </summary>
        static string RegPfad
        {
            get
            {
                // Testbetrieb: eigener Unterbaum
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN")))
                    return @"Software\LANVEDOR Tools\DalnoNia Probe\"
                        + Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN").GetHashCode().ToString("x");
                return @"Software\LANVEDOR Tools\DalnoNia";
            }
        }
        /// <summary>
        /// Holds token, signed payload, check time, holder, trial start and version notice; Lesen
        /// and Schreiben are its only readers and writers here.
        /// </summary>
        static string Datei { get { return Path.Combine(Einstellungen.Ordner, "lizenz.json"); } }
        /// <summary>
        /// Shared serializer; JSON objects come back as Dictionary&lt;string, object&gt;, including
        /// nested ones such as "inhaber".
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>Was der Lizenz-Dialog und die Leiste gerade anzeigen dürfen.</summary>
        public sealed class Stand
        {
            public string Art = "";                 // master | lizenziert | test | ungueltig | pruefung-faellig | ohne
            /// <summary>
            /// True for master, for licensed within the grace period, for an active trial, and for
            /// "ungueltig" while trial days remain.
            /// </summary>
            public bool LeisteFrei;
            public int TestTage;
            public string Email = "";
            public string Token = "";
            public string Name = "";                // aus der signierten Antwort, für die Anzeige im Dialog
            /// <summary>
            /// Joins only the non-empty parts, e.g. Name "Ana Berg" and Email "" gives "Ana Berg";
            /// both empty gives "".
            /// </summary>
            public string Wer { get { return string.Join(", ", new[] { Name, Email }.Where(x => x != "")); } }
            /// <summary>
            /// Stays -1 unless Zustand returns "lizenziert".
            /// </summary>
            public int KarenzRestTage = -1;         // verbleibende Tage bis zur fälligen Nachprüfung

            public string Text
            {
                get
                {
                    // Any Art not listed, including "ohne", falls to the default text; the trial
                    // uses the singular key only when exactly one day is left.
                    switch (Art)
                    {
                        case "master": return Texte.Get("liz_master");
                        case "lizenziert": return Texte.Get("liz_ok") + (Wer != "" ? " – " + Wer : "");
                        case "test": return Texte.Get(TestTage == 1 ? "liz_test1" : "liz_test", TestTage);
                        case "ungueltig": return Texte.Get("liz_ungueltig");
                        case "pruefung-faellig": return Texte.Get("liz_pruefen");
                        default: return Texte.Get("liz_ohne");
                    }
                }
            }
        }

        /// <summary>
        /// The order decides precedence: master beats everything, then an active record with a
        /// check time, then the trial. A stored answer that no longer verifies gives "ungueltig"
        /// but still frees the bar while trial days remain.
        /// </summary>
        public static Stand Zustand()
        {
            var d = Lesen();
            // Computed before any branch, so the trial start is written for licensed users too and
            // "ungueltig" can fall back to it.
            int testTage = TestTageUebrig(d);
            if (Wahr(d, "master"))
                return new Stand { LeisteFrei = true, Art = "master", Token = Str(d, "token") };

            // Both aktiv and a check time are required; after Nachpruefen sets aktiv to false,
            // this block is skipped and only the trial or "ohne" remain.
            if (Wahr(d, "aktiv") && Str(d, "geprueftAm") != "")
            {
                // The stored payload is verified again on every call, so an edited file, a passed
                // expiry or a changed RechnerId turns the state into "ungueltig".
                var inhalt = UnterschriftGueltig(Str(d, "token"), Str(d, "nutzlast"), Str(d, "signatur"));
                if (inhalt == null)
                    return new Stand { Art = "ungueltig", Token = Str(d, "token"), LeisteFrei = testTage > 0, TestTage = testTage };
                // geprueftAm is written in round-trip "o" format by Aktivieren and Nachpruefen;
                // RoundtripKind keeps it as UTC.
                double datenAlter = (DateTime.UtcNow - DateTime.Parse(Str(d, "geprueftAm"), null, DateTimeStyles.RoundtripKind).ToUniversalTime()).TotalDays;
                var wessen = Str(inhalt, "email");                 // signiert ist maßgeblich, was die Antwort versprach
                // Payloads without an email field fall back to the address stored at activation.
                if (wessen == "") wessen = Str(d, "email");
                // Example: checked 10.5 days ago gives datenAlter 10.5 <= 14 and KarenzRestTage
                // Ceiling(3.5) = 4; at 14.2 days the next line applies.
                if (datenAlter <= KARENZ_TAGE)
                    return new Stand { LeisteFrei = true, Art = "lizenziert", Token = Str(d, "token"), Email = wessen, Name = InhaberName(d), KarenzRestTage = Math.Max(0, (int)Math.Ceiling(KARENZ_TAGE - datenAlter)) };
                // Past the grace period the bar stays locked even if trial days remain, until
                // Nachpruefen renews geprueftAm.
                return new Stand { Art = "pruefung-faellig", Token = Str(d, "token"), Email = wessen, Name = InhaberName(d) };
            }
            // Reached when there is no active record or it was given up.
            if (testTage > 0)
                return new Stand { LeisteFrei = true, Art = "test", TestTage = testTage, Token = Str(d, "token") };
            return new Stand { Art = "ohne", Token = Str(d, "token") };
        }

        /// <summary>
        /// Example: start 2.3 days ago gives rest 4.7, so 5 days; start 8 days ago gives a negative
        /// rest, so 0; a start 3 days in the future gives 10, clamped to 7.
        /// </summary>
        static int TestTageUebrig(Dictionary<string, object> d)
        {
            DateTime start = TestBeginn(d);
            double rest = (start.AddDays(TESTTAGE) - DateTime.UtcNow).TotalDays;
            return Math.Max(0, Math.Min(TESTTAGE, (int)Math.Ceiling(rest)));
        }

        /// <summary>
        /// Frühester Testbeginn aus Datendatei und Registrierung. Der gewählte Anfang wird in
        /// beide Quellen zurückgeschrieben.
        /// </summary>
        static DateTime TestBeginn(Dictionary<string, object> d)
        {
            // Collects every parseable start from the file and the registry; unparseable or empty
            // values are skipped.
            var quellen = new List<DateTime>();
            DateTime aus;
            if (DateTime.TryParse(Str(d, "testBeginn"), null, DateTimeStyles.RoundtripKind, out aus)) quellen.Add(aus.ToUniversalTime());
            DateTime reg;
            if (DateTime.TryParse(RegLesen("Erststart"), null, DateTimeStyles.RoundtripKind, out reg)) quellen.Add(reg.ToUniversalTime());
            // With no usable source the trial starts now, i.e. at the first call.
            DateTime anfang = quellen.Count == 0 ? DateTime.UtcNow : quellen[0];
            // The earliest value wins, so removing only one of the two sources cannot move the
            // start later.
            foreach (DateTime t in quellen) if (t < anfang) anfang = t;
            // Compared as "o" strings; the file is rewritten only when the value differs, not on
            // every Zustand call.
            string iso = anfang.ToString("o");
            if (Str(d, "testBeginn") != iso)
            {
                d["testBeginn"] = iso;
                Schreiben(d);
            }
            // The registry is brought to the same value, so both sources agree afterwards.
            if (RegLesen("Erststart") != iso) RegSchreiben("Erststart", iso);
            return anfang;
        }

        /// <summary>Testhilfe: Testbeginn auf einen Zeitpunkt setzen.</summary>
        public static void ProbeTestbeginn(DateTime utc)
        {
            // Overwrites both sources directly, so the next TestBeginn finds the same value in
            // each and cannot pick an older one.
            var d = Lesen();
            d["testBeginn"] = utc.ToString("o");
            Schreiben(d);
            RegSchreiben("Erststart", utc.ToString("o"));
        }

        /// <summary>Vergleicht den SHA-256 des Schlüssels zeitkonstant mit dem Master-Hash.
        /// Master-Schlüssel schalten ohne Shop-Antwort frei.</summary>
        static bool IstMaster(string token)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Normalised like Aktivieren does (trim, upper case) before hashing;
                // BitConverter's "AB-CD" form is turned into plain lowercase hex to match the
                // stored hash.
                string hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(token.Trim().ToUpperInvariant()))).Replace("-", "").ToLowerInvariant();
                // A length difference already makes diff non-zero; the loop then ORs every
                // character difference without stopping at the first mismatch.
                int diff = hex.Length ^ MASTER_HASH.Length;
                for (int i = 0; i < Math.Min(hex.Length, MASTER_HASH.Length); i++) diff |= hex[i] ^ MASTER_HASH[i];
                return diff == 0;
            }
        }

        /// <summary>Prüft eine signierte Shop-Antwort durch RSA/PKCS#1-SHA256 mit dem in diesem
        /// Programm festgebrannten Verlagsschlüssel. Nur mit Inhalt zurück, wenn die Unterschrift
        /// stimmt UND der Inhalt zu diesem Token und diesem Rechner passt (Token-Bindung).</summary>
        static Dictionary<string, object> UnterschriftGueltig(string token, string nutzlast, string signatur)
        {
            // Missing payload or signature means no valid answer without touching the key.
            if (string.IsNullOrEmpty(nutzlast) || string.IsNullOrEmpty(signatur)) return null;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(SpkiLesen(Convert.FromBase64String(SERVER_SCHLUESSEL)));
                    // The signature covers the UTF-8 bytes of the payload string exactly as
                    // received, which is why the raw string is stored and not a re-serialised
                    // object.
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(nutzlast), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signatur)))
                        return null;
                }
                // The payload is parsed only after the signature has matched.
                var d = Json.Deserialize<Dictionary<string, object>>(nutzlast);
                // Token comparison ignores case and surrounding spaces; a payload without a token
                // is rejected.
                if (Str(d, "token").Trim().ToUpperInvariant() != (token ?? "").Trim().ToUpperInvariant() || Str(d, "token") == "") return null;
                // Machine binding: any change to host name, user, architecture or core count
                // changes RechnerId and invalidates stored answers.
                if (Str(d, "rechner") != RechnerId()) return null;
                // Expiry is optional; when present and already past, the answer counts as invalid.
                // Parse errors end in the catch below and also yield null.
                if (Str(d, "ablauf") != "" && DateTime.Parse(Str(d, "ablauf")).ToUniversalTime() < DateTime.UtcNow) return null;
                return d;
            }
            catch { return null; }
        }

        /// <summary>
        /// Minimaler, fest eingebauter DER-Leser für SubjectPublicKeyInfo: überspringt den
        /// AlgorithmIdentifier und übernimmt ModulusN und ExponentE. Genügt für diesen einen,
        /// hier eingebrannten Schlüssel und braucht keine Fremdbibliothek.
        /// </summary>
        static RSAParameters SpkiLesen(byte[] der)
        {
            // Read position shared by both helpers; every step below advances it.
            int p = 0;
            // DER length: below 0x80 the byte is the length; otherwise its low 7 bits count the
            // big-endian bytes that follow, e.g. 0x82 0x01 0x0A gives 266.
            Func<int> laenge = () =>
            {
                int b = der[p++];
                if (b < 0x80) return b;
                int n = b & 0x7f, l = 0;
                for (; n > 0; n--) l = (l << 8) | der[p++];
                return l;
            };
            // Checks the tag byte and moves past it; any other tag throws, which callers turn into
            // a failed check.
            Action<byte> erwarte = tag => { if (der[p++] != tag) throw new CryptographicException("SPKI"); };

            erwarte(0x30); laenge();          // Sequenz
            // The algorithm identifier is skipped by its length without checking its content.
            erwarte(0x30); int algoLen = laenge(); p += algoLen;   // AlgorithmIdentifier überspringen
            // p++ skips the unused-bits byte at the start of the BIT STRING.
            erwarte(0x03); laenge(); p++;     // BIT STRING, führendes 0x00
            erwarte(0x30); laenge();          // RSAPublicKey
            erwarte(0x02); int modLen = laenge(); var mod = new byte[modLen]; Array.Copy(der, p, mod, 0, modLen); p += modLen;
            // The position is not advanced after the exponent because nothing more is read.
            erwarte(0x02); int expLen = laenge(); var exp = new byte[expLen]; Array.Copy(der, p, exp, 0, expLen);

            // DER integers carry a leading zero when the top bit is set, while RSAParameters wants
            // unsigned bytes; e.g. 257 bytes starting with 0 become 256.
            if (mod[0] == 0) { var rein = new byte[mod.Length - 1]; Array.Copy(mod, 1, rein, 0, rein.Length); mod = rein; }   // führendes 0x00 abschneiden
            return new RSAParameters { Modulus = mod, Exponent = exp };
        }

        /// <summary>Schlüsselgröße des eingebrannten Verlagsschlüssels.</summary>
        public static int SchluesselBits()
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(SpkiLesen(Convert.FromBase64String(SERVER_SCHLUESSEL)));
                // KeySize follows from the imported modulus length.
                return rsa.KeySize;
            }
        }

        /// <summary>32-stelliger hexadezimaler Rechnerausweis.</summary>
        public static string RechnerId()
        {
            // Hostname + Benutzername + Architektur + Kernzahl, per SHA-256 verdichtet.
            string arch = Environment.Is64BitOperatingSystem ? "x64" : "ia32";
            // Joined with "|"; only the first 32 hex characters, i.e. 16 of the 32 hash bytes, are
            // kept.
            string roh = string.Join("|", Dns.GetHostName(), Environment.UserName, arch, Environment.ProcessorCount);
            using (SHA256 m = SHA256.Create())
                return BitConverter.ToString(m.ComputeHash(Encoding.UTF8.GetBytes(roh))).Replace("-", "").ToLowerInvariant().Substring(0, 32);
        }

        /// <summary>Vom Server gemeldete Version samt Hinweisen und Unterschrift.</summary>
        public sealed class VersionsAuskunft
        {
            public string Version = "";
            public string Hinweis = "";
            public string HinweisEn = "";
            /// <summary>
            /// Raw signed payload and its signature, which callers can check with SignaturPruefen;
            /// empty if the server never sent both.
            /// </summary>
            public string Nutzlast = "";
            public string Signatur = "";
        }

        /// <summary>Holt den Versionshinweis vom Server, merkt ihn in der Datendatei und gibt den gemerkten Stand zurück.</summary>
        public static VersionsAuskunft VersionHolen()
        {
            // The version request carries no token, so it also works without a licence.
            var a = Anfrage("/wp-json/lanvedor/v1/version", new Dictionary<string, object> { ["produkt"] = PRODUKT });
            var d = Lesen();
            // Only a successful 200 answer with a parsed body replaces the stored notice;
            // otherwise the previously stored values are returned, so offline use still shows the
            // last notice.
            if (a.fehler == null && a.status == 200 && a.daten != null)
            {
                d["serverVersion"] = Str(a.daten, "version");
                d["versionHinweis"] = Str(a.daten, "versionHinweis");
                d["versionHinweisEn"] = Str(a.daten, "versionHinweisEn");
                // Payload and signature are kept only as a pair; an answer lacking either leaves
                // the earlier pair in place.
                if (Str(a.daten, "versionNutzlast") != "" && Str(a.daten, "versionSignatur") != "")
                {
                    d["versionNutzlast"] = Str(a.daten, "versionNutzlast");
                    d["versionSignatur"] = Str(a.daten, "versionSignatur");
                }
                Schreiben(d);
            }
            return GemerkteVersion(d);
        }

        /// <summary>
        /// Public form that reads the file itself.
        /// </summary>
        public static VersionsAuskunft GemerkteVersion() { return GemerkteVersion(Lesen()); }

        static VersionsAuskunft GemerkteVersion(Dictionary<string, object> d)
        {
            return new VersionsAuskunft
            {
                Version = Str(d, "serverVersion"),
                Hinweis = Str(d, "versionHinweis"),
                HinweisEn = Str(d, "versionHinweisEn"),
                Nutzlast = Str(d, "versionNutzlast"),
                Signatur = Str(d, "versionSignatur")
            };
        }

        /// <summary>
        /// Prüft nur die Unterschrift (nicht Token, Rechner oder Ablauf), etwa für den
        /// signierten Versionshinweis.
        /// </summary>
        public static bool SignaturPruefen(string nutzlast, string signatur)
        {
            // Same signature step as UnterschriftGueltig; bad Base64 or key errors end in the
            // catch and give false.
            if (string.IsNullOrEmpty(nutzlast) || string.IsNullOrEmpty(signatur)) return false;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(SpkiLesen(Convert.FromBase64String(SERVER_SCHLUESSEL)));
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(nutzlast), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signatur));
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Invalid JSON gives null instead of an exception.
        /// </summary>
        public static Dictionary<string, object> JsonLesen(string text)
        {
            try { return Json.Deserialize<Dictionary<string, object>>(text); }
            catch { return null; }
        }
        /// <summary>
        /// Exposes Str: a missing or null value gives "", others are converted with the invariant
        /// culture.
        /// </summary>
        public static string Feld(Dictionary<string, object> d, string k) { return Str(d, k); }

        /// <summary>Liegt die Adresse per HTTPS auf dem Shop-Server?</summary>
        public static bool EigeneAdresse(Uri u)
        {
            // Only https and the two exact host names pass; the redirect check in Anfrage uses the
            // same rule.
            return u != null && u.Scheme == "https"
                && (u.Host == SERVER || u.Host == "www.lizenz-shop.example");
        }

        /// <summary>
        /// Fragt beim Shop das für diese Lizenz freigegebene Update-Paket ab. Nur eine Adresse
        /// auf dem Shop-Server wird zurückgegeben, sonst leer.
        /// </summary>
        public static string UpdateLink()
        {
            var d = Lesen();
            // Master keys and inactive or missing tokens get no update link.
            if (Wahr(d, "master") || Str(d, "token") == "" || !Wahr(d, "aktiv"))
                return "";
            var a = Anfrage("/wp-json/lanvedor/v1/plugin-update",
                new Dictionary<string, object> { ["produkt"] = PRODUKT, ["token"] = Str(d, "token"), ["rechner"] = RechnerId() });
            if (a.fehler != null || a.status != 200 || a.daten == null) return "";
            string paket = Str(a.daten, "paket");
            // A relative or malformed address makes new Uri throw, which also gives "".
            try { return paket != "" && EigeneAdresse(new Uri(paket)) ? paket : ""; }
            catch { return ""; }
        }

        /// <summary>Kauf/Aktivierung auf der Maschine. Master-Schlüssel durchlaufen die REST-Schicht nie.</summary>
        public static string Aktivieren(string token)
        {
            // Normalised once here so the stored token matches the comparisons in IstMaster and
            // UnterschriftGueltig.
            token = (token ?? "").Trim().ToUpperInvariant();
            if (token == "") return Texte.Get("liz_kein_token");
            // A null return means success for both paths; any other return is a message text for
            // the user.
            if (IstMaster(token))
            {
                var d = Lesen();
                d["token"] = token;
                d["master"] = true;
                d["aktiv"] = true;
                d["geprueftAm"] = DateTime.UtcNow.ToString("o");
                Schreiben(d);
                return null;
            }
            var a = Anfrage("/wp-json/lanvedor/v1/aktivieren",
                new Dictionary<string, object> { ["token"] = token, ["rechner"] = RechnerId(), ["produkt"] = PRODUKT });
            if (a.fehler != null) return a.fehler;
            // Str on a null body gives "", so a missing reason falls back to the generic text.
            if (a.status != 200 || a.daten == null || !Wahr(a.daten, "gueltig"))
                return Str(a.daten, "grund") != "" ? Str(a.daten, "grund") : Texte.Get("liz_token_falsch");
            // Nothing is stored unless the answer verifies for this token and machine.
            var inhalt = UnterschriftGueltig(token, Str(a.daten, "nutzlast"), Str(a.daten, "signatur"));
            if (inhalt == null)
                return Texte.Get("liz_unterschrift");
            var c = Lesen();
            c["token"] = token;
            c["aktiv"] = true;
            // A signed email takes precedence over the unsigned one in the body.
            c["email"] = Str(inhalt, "email") != "" ? Str(inhalt, "email") : Str(a.daten, "email");
            // Clears the previous holder, so an answer without "inhaber" leaves no earlier name
            // behind.
            c.Remove("inhaber");
            InhaberMerken(c, a.daten);
            c["nutzlast"] = Str(a.daten, "nutzlast");
            c["signatur"] = Str(a.daten, "signatur");
            // Starts the 14-day grace period counted in Zustand.
            c["geprueftAm"] = DateTime.UtcNow.ToString("o");
            Schreiben(c);
            return null;
        }

        /// <summary>Nachprüfung. Bei Erfolg zählt die Lizenz 14 Tage weiter, bei Ablehnung wird sie aufgegeben.</summary>
        public static void Nachpruefen()
        {
            var d = Lesen();
            // Same guard as UpdateLink: masters and inactive records are never checked online.
            if (Wahr(d, "master") || Str(d, "token") == "" || !Wahr(d, "aktiv")) return;
            var a = Anfrage("/wp-json/lanvedor/v1/pruefen", new Dictionary<string, object> { ["token"] = Str(d, "token"), ["rechner"] = RechnerId(), ["produkt"] = PRODUKT });
            if (a.fehler != null || a.status != 200 || a.daten == null) return;   // nicht erreichbar: 14-tägige Karenz greift
            if (Wahr(a.daten, "gueltig"))
            {
                // A positive answer that does not verify changes nothing; the existing grace
                // period keeps running.
                if (UnterschriftGueltig(Str(d, "token"), Str(a.daten, "nutzlast"), Str(a.daten, "signatur")) == null)
                    return;
                // Unlike Aktivieren, the old holder is not removed first, so an answer without
                // "inhaber" keeps the earlier one.
                InhaberMerken(d, a.daten);
                d["nutzlast"] = Str(a.daten, "nutzlast");
                d["signatur"] = Str(a.daten, "signatur");
                d["geprueftAm"] = DateTime.UtcNow.ToString("o");
                Schreiben(d);
            }
            else
            {
                // Only an explicit boolean false deactivates the record and stores the reason; a
                // missing or non-boolean "gueltig" leaves it untouched.
                object g; if (a.daten.TryGetValue("gueltig", out g) && g is bool && !(bool)g) { d["aktiv"] = false; d["abgelehnt"] = Str(a.daten, "grund"); Schreiben(d); }
            }
        }

        /// <summary>Name und E-Mail aus der signierten Antwort merken (nur Anzeige, das Token bleibt der Beleg).</summary>
        static void InhaberMerken(Dictionary<string, object> d, Dictionary<string, object> antwort)
        {
            object o;
            // A missing or non-object "inhaber" leaves any stored holder unchanged.
            if (antwort == null || !antwort.TryGetValue("inhaber", out o)) return;
            var p = o as Dictionary<string, object>;
            if (p == null) return;
            // Trims and cuts to n characters, e.g. a 70-character first name is stored with 60.
            string Kurz(string k, int n)
            {
                string v = Str(p, k).Trim();
                return v.Length > n ? v.Substring(0, n) : v;
            }
            string vor = Kurz("vorname", 60), nach = Kurz("nachname", 60);
            string name = Kurz("name", 120);
            // Without a full name, first and last name are joined; both empty gives "".
            if (name == "") name = (vor + " " + nach).Trim();
            // Stored as a nested object; after a JSON round trip it reads back as
            // Dictionary<string, object>, which InhaberName relies on.
            d["inhaber"] = new Dictionary<string, object> { ["name"] = name, ["email"] = Kurz("email", 190), ["vorname"] = vor, ["nachname"] = nach };
        }

        /// <summary>Name aus der gemerkten Antwort, leer wenn keiner gemerkt ist.</summary>
        static string InhaberName(Dictionary<string, object> d)
        {
            object o;
            // No holder or a value of another type gives an empty name.
            if (!d.TryGetValue("inhaber", out o)) return "";
            var p = o as Dictionary<string, object>; if (p == null) return "";
            string n = Str(p, "name").Trim();
            return n != "" ? n : (Str(p, "vorname") + " " + Str(p, "nachname")).Trim();
        }

        /// <summary>Testhilfe: ermittelt die Inhaberzeile so, wie Aktivieren() sie schreibt,
        /// ohne Server.</summary>
        public static string ProbeInhaber(string antwortJson, string mail)
        {
            var d = new Dictionary<string, object>();
            // Fills a fresh dictionary without touching the data file.
            InhaberMerken(d, Json.Deserialize<Dictionary<string, object>>(antwortJson));
            // einmal durch JSON, so wie die Daten nach Lesen() vorliegen
            d = Json.Deserialize<Dictionary<string, object>>(Json.Serialize(d));
            return new Stand { Art = "lizenziert", Email = mail, Name = InhaberName(d) }.Wer;
        }

        /// <summary>Token und alle daran hängenden Angaben aus der Datendatei löschen.</summary>
        public static void TokenEntfernen()
        {
            var d = Lesen();
            // Trial start and version notice stay, and the registry is untouched, so removing the
            // token does not restart the trial.
            foreach (var k in new[] { "token", "email", "inhaber", "aktiv", "geprueftAm", "abgelehnt", "master", "nutzlast", "signatur" }) d.Remove(k);
            Schreiben(d);
        }

        // ---------------------------------------------------------------- HTTPS-POST

        sealed class Antwort { public int status; public Dictionary<string, object> daten; public string fehler; }

        /// <summary>
        /// Returns either fehler for transport, redirect or parse failures, or status with the
        /// parsed body; tiefe limits redirect hops to three.
        /// </summary>
        static Antwort Anfrage(string pfad, Dictionary<string, object> koerper, string host = "lizenz-shop.example", int tiefe = 0)
        {
            try
            {
                // Adds TLS 1.2 and 1.3 to the process-wide protocol setting without removing
                // others.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                var anfrage = (HttpWebRequest)WebRequest.Create("https://" + host + pfad);
                anfrage.Method = "POST";
                anfrage.ContentType = "application/json";
                anfrage.Timeout = 12000;
                // Existing comment covers the reason; the check itself happens at the redirect
                // branch below.
                anfrage.AllowAutoRedirect = false;          // Weiterleitungen nach unseren Regeln prüfen, nicht blind folgen
                byte[] leib = Encoding.UTF8.GetBytes(Json.Serialize(koerper));
                using (var s = anfrage.GetRequestStream()) s.Write(leib, 0, leib.Length);
                HttpWebResponse antwort;
                // Error status codes arrive as WebException; their response is read like a normal
                // one, so status and body such as "grund" reach the caller.
                try { antwort = (HttpWebResponse)anfrage.GetResponse(); }
                catch (WebException fehler) when (fehler.Response is HttpWebResponse block) { antwort = block; }
                using (antwort)
                {
                    int code = (int)antwort.StatusCode;
                    // At depth 3 a further redirect is no longer followed and its body is parsed
                    // as the answer.
                    if (code >= 300 && code < 400 && antwort.Headers["Location"] != null && tiefe < 3)
                    {
                        // Location may be relative; it is resolved against the current URL.
                        var ziel = new Uri(new Uri("https://" + host + pfad), antwort.Headers["Location"]);
                        bool zulaessig = ziel.Scheme == "https"
                            && (ziel.Host == SERVER || ziel.Host == "www.lizenz-shop.example");
                        if (!zulaessig) return new Antwort { fehler = Texte.Get("liz_umleitung") };
                        // The same body is posted again to the new path on the allowed host.
                        return Anfrage(ziel.PathAndQuery, koerper, ziel.Host, tiefe + 1);
                    }
                    using (var leser = new StreamReader(antwort.GetResponseStream(), Encoding.UTF8))
                    {
                        string text = leser.ReadToEnd();
                        // A body that is not JSON becomes an "unreadable" error that still carries
                        // the status code.
                        try { return new Antwort { status = code, daten = Json.Deserialize<Dictionary<string, object>>(text) }; }
                        catch { return new Antwort { status = code, fehler = Texte.Get("liz_unlesbar") }; }
                    }
                }
            }
            catch (Exception f)
            {
                // Any other failure, e.g. timeout or DNS, returns the connection text followed by
                // the exception message.
                return new Antwort { fehler = Texte.Get("liz_keine_verbindung") + " " + f.Message };
            }
        }

        // ---------------------------------------------------------------- Speicher

        static Dictionary<string, object> Lesen()
        {
            try
            {
                // A missing file, a read or parse error, or JSON null all give an empty
                // dictionary, so callers never receive null.
                if (File.Exists(Datei))
                    return Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Datei, Encoding.UTF8)) ?? new Dictionary<string, object>();
            }
            catch { }
            return new Dictionary<string, object>();
        }
        static void Schreiben(Dictionary<string, object> d)
        {
            // Creates the folder first; failures are ignored, so a failed write only shows as
            // older data on the next Lesen.
            try { Directory.CreateDirectory(Path.GetDirectoryName(Datei)); File.WriteAllText(Datei, Json.Serialize(d), Encoding.UTF8); } catch { }
        }
        static string RegLesen(string name)
        {
            // A missing key, a missing value, a non-string value or any error gives "".
            try { using (var k = Registry.CurrentUser.OpenSubKey(RegPfad)) return k != null ? (k.GetValue(name) as string) ?? "" : ""; }
            catch { return ""; }
        }
        static void RegSchreiben(string name, string wert)
        {
            // CreateSubKey opens the key or creates it.
            try { using (var k = Registry.CurrentUser.CreateSubKey(RegPfad)) k.SetValue(name, wert); }
            catch { }
        }
        /// <summary>Testhilfe: den Registry-Unterbaum des Testbetriebs entfernen.</summary>
        public static void ProbeRegistryLoeschen()
        {
            // Only in test mode, so the normal key is never deleted here.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return;
            try { Registry.CurrentUser.DeleteSubKeyTree(RegPfad, false); } catch { }
        }

        static string Str(Dictionary<string, object> d, string k)
        {
            // Invariant conversion, e.g. a number 5 gives "5" and true gives "True".
            object v; return d != null && d.TryGetValue(k, out v) && v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : "";
        }
        static bool Wahr(Dictionary<string, object> d, string k)
        {
            // Only a real boolean true counts; the string "true" gives false.
            object v; return d != null && d.TryGetValue(k, out v) && v is bool b && b;
        }
    }
}
