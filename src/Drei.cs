/*
 * Turns Segoe Fluent glyph characters into names of bundled PNG icons, loads those icons from
 * embedded resources when first asked for, and draws them. Name maps a glyph to a name, Bild turns
 * that name into an image kept in a shared static cache, and Malen draws the image, optionally
 * enlarged over a soft accent-coloured glow.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace DalnoNia
{
    /// <summary>Die vorbereiteten Symbole aus Ordner drei/ – nach der Segoe-Fluent-Schrift Glyphe für Glyphe benannt.</summary>
    internal static class Drei
    {
        /// <summary>
        /// Keys are single private-use characters; several glyphs can share one image, as both
        /// runter and abruf each have two keys.
        /// </summary>
        private static readonly Dictionary<string, string> NachGlyphe = new Dictionary<string, string>
        {
            { "\uE713", "zahnrad" }, { "\uE71D", "rakete" }, { "\uE700", "computer" }, { "\uE72B", "zurueck" },
            { "\uE790", "palette" }, { "\uE8D7", "schluessel" }, { "\uE897", "info" }, { "\uECAA", "paket" },
            { "\uE8B7", "ordner" }, { "\uEC4E", "kompass" }, { "\uE71B", "link" }, { "\uE8F1", "ordner-offen" },
            { "\uE738", "lineal" }, { "\uE91B", "bild" }, { "\uE8AC", "stift" }, { "\uE74D", "muell" },
            { "\uE74A", "hoch" }, { "\uE74B", "runter" }, { "\uE72A", "runter" }, { "\uE7BF", "korb" },
            { "\uE896", "abruf" }, { "\uE72C", "abruf" }, { "\uE774", "globus" }, { "\uE939", "sprechblase" },
            { "\uE735", "funkeln" }, { "\uE718", "pin" }
        };

        /// <summary>
        /// Keyed by icon name and shared by all callers, so every caller gets the same Image
        /// instance for a name; disposing one would break later draws. A null value records a
        /// failed load so that resource is not tried again.
        /// </summary>
        private static readonly Dictionary<string, Image> Speicher = new Dictionary<string, Image>();

        /// <summary>Der vorbereitete Name zu einem Glyphen-Zeichen; null, wenn es keiner ist.</summary>
        public static string Name(string glyphe)
        {
            string name;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            return glyphe != null && NachGlyphe.TryGetValue(glyphe, out name) ? name : null;
        }

        /// <summary>
        /// The resource name is built as drei.&lt;name&gt;.png, e.g. zahnrad becomes
        /// drei.zahnrad.png; the result may be null and callers must handle that.
        /// </summary>
        public static Image Bild(string name)
        {
            // Null or empty names return null without touching the cache, since a null key would
            // throw there.
            if (string.IsNullOrEmpty(name)) return null;
            Image bild;
            if (Speicher.TryGetValue(name, out bild)) return bild;
            try
            {
                // Image.FromStream needs its stream to stay open for the image's lifetime. Copying
                // into a new Bitmap lets the stream and the decoded image be disposed here. A
                // missing resource gives a null stream and caches null.
                using (System.IO.Stream strom = typeof(Drei).Assembly.GetManifestResourceStream("drei." + name + ".png"))
                using (Image roh = strom == null ? null : Image.FromStream(strom))
                    bild = roh == null ? null : new Bitmap(roh);
            }
            catch { bild = null; }
            // Stored after the catch, so a decoding failure is cached as null just like a missing
            // resource.
            Speicher[name] = bild;
            return bild;
        }

        /// <summary>
        /// The interpolation mode is set on the caller's Graphics and stays set after the call.
        /// With ueber the rectangle grows by 8% and the 8% width growth is split 4% per side to
        /// stay centred, while Y moves up 10% to lift it: (0,0,40,40) becomes (-1.6,-4,43.2,43.2).
        /// </summary>
        public static void Malen(Graphics g, Image bild, RectangleF r, bool ueber, Thema t)
        {
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            if (ueber)
            {
                r = new RectangleF(r.X - r.Width * 0.04f, r.Y - r.Height * 0.10f, r.Width * 1.08f, r.Height * 1.08f);
                using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // Inflate adds 25% of the enlarged size on every side, so the example glow
                    // ellipse is (-12.4,-14.8,64.8,64.8) and spreads well beyond the icon.
                    RectangleF rw = RectangleF.Inflate(r, r.Width * 0.25f, r.Height * 0.25f);
                    gp.AddEllipse(rw);
                    using (System.Drawing.Drawing2D.PathGradientBrush b = new System.Drawing.Drawing2D.PathGradientBrush(gp))
                    {
                        // The centre is more opaque on dark themes (alpha 90) than on light ones
                        // (38); the edge is fully transparent, so the glow fades outward to
                        // nothing.
                        b.CenterColor = Color.FromArgb(t.Dunkel ? 90 : 38, t.Accent);
                        b.SurroundColors = new[] { Color.FromArgb(0, t.Accent) };
                        g.FillPath(b, gp);
                    }
                }
            }
            // bild must not be null; DrawImage throws on a null image, and Bild can return null.
            g.DrawImage(bild, r);
        }
    }
}
