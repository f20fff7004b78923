/*
 * Modal picker that fills a SymbolRaster with either the keys of a built-in library or the image
 * and icon files found in a user category's folder. The category list always begins with
 * bib:modern and bib:retro, followed by the categories from the settings, so a list index minus
 * two is a position in e.Kategorien. Choosing a symbol, picking an image file or pressing the
 * automatic button sets Ergebnis and closes with OK. Adding or removing a category changes the
 * settings, saves them and refills the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    // Auswahl eines Symbols aus einem Raster: mitgelieferte Bibliotheken und eigene,
    // nachziehbare Kategorien.
    internal sealed class Symbolwahl : Form
    {
        private readonly Einstellungen e;
        private readonly Thema t;
        private readonly float sk;
        private readonly LanvedorAuswahl kategorie;
        private readonly SymbolRaster raster;
        private readonly Label hinweis;
        /// <summary>
        /// Stays null unless the dialog closes with OK. A choice passes through
        /// Bibliotheken.Sichern, and the automatic button sets it to empty.
        /// </summary>
        public string Ergebnis;

        public Symbolwahl(Einstellungen e, Thema t, float sk, string aktuell)
        {
            this.e = e; this.t = t; this.sk = sk;
            Text = Texte.Get("symbol_titel");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = t.Bg; ForeColor = t.Text; ShowInTaskbar = false;
            AutoScaleMode = AutoScaleMode.None;
            Font = new Font("Segoe UI", 12f * sk, GraphicsUnit.Pixel);
            ClientSize = new Size(S(600), S(520));
            HandleCreated += (_, __) => Native.DunkleTitelleiste(Handle, t.Dunkel);

            Controls.Add(new Label { Text = Texte.Get("symbol_kategorie"), Left = S(20), Top = S(16), Width = S(300), Height = S(20), ForeColor = t.Text2 });
            kategorie = new LanvedorAuswahl { Left = S(20), Top = S(38), Width = S(300), Height = S(32), T = t, Font = Font };
            kategorie.Gewaehlt += v => Zeigen(v);
            Controls.Add(kategorie);
            // None keeps these buttons from closing the dialog; their own Click handlers are added
            // instead.
            LanvedorKnopf neu = Dialoge.Knopf(this, t, sk, "+", 328, 38, 36, DialogResult.None, false);
            neu.Click += (_, __) => KategorieAnlegen();
            LanvedorKnopf weg = Dialoge.Knopf(this, t, sk, "−", 370, 38, 36, DialogResult.None, false);
            weg.Click += (_, __) => KategorieEntfernen();
            new ToolTip().SetToolTip(neu, Texte.Get("kategorie_neu"));
            new ToolTip().SetToolTip(weg, Texte.Get("kategorie_weg"));

            raster = new SymbolRaster
            {
                Left = S(20), Top = S(82), Width = S(560), Height = S(370), T = t, Gewaehlt = aktuell ?? "", Skala = sk,
                Bild = k => Symbolbibliothek.IstKennung(k) ? Symbolbibliothek.Bild(k) : Symbole.AusDatei(k),
                Tipp = k => Symbolbibliothek.IstKennung(k) ? Symbolbibliothek.Anzeige(k.Substring(k.IndexOf('/') + 1)) : Path.GetFileName(k)
            };
            // Double-click and OK both pass the selected key through Bibliotheken.Sichern before
            // closing.
            raster.Doppelt += () => { Ergebnis = Bibliotheken.Sichern(raster.Gewaehlt); DialogResult = DialogResult.OK; };
            Controls.Add(raster);

            // The hint label covers the top of the grid and is brought to the front so it shows
            // for empty categories.
            hinweis = new Label { Left = S(20), Top = S(82), Width = S(560), Height = S(60), ForeColor = t.Text3, Visible = false };
            Controls.Add(hinweis);
            hinweis.BringToFront();

            Dialoge.Knopf(this, t, sk, Texte.Get("symbol_auto"), 20, 470, 130, DialogResult.None, false)
                .Click += (_, __) => { Ergebnis = ""; DialogResult = DialogResult.OK; };
            Dialoge.Knopf(this, t, sk, Texte.Get("symbol_datei"), 158, 470, 130, DialogResult.None, false)
                .Click += (_, __) => DateiWaehlen();
            Dialoge.Knopf(this, t, sk, Texte.Get("abbrechen"), 332, 470, 120, DialogResult.Cancel, false);
            Dialoge.Knopf(this, t, sk, Texte.Get("ok"), 460, 470, 120, DialogResult.None, true)
                .Click += (_, __) => { Ergebnis = Bibliotheken.Sichern(raster.Gewaehlt); DialogResult = DialogResult.OK; };

            // Opens on the library of the current key, so "bib:retro/x" gives "bib:retro".
            // Otherwise it opens on the first category whose folder starts the current path, and
            // failing that on the modern library.
            string startwert = "bib:modern";
            if (Symbolbibliothek.IstKennung(aktuell))
                startwert = aktuell.Substring(0, aktuell.IndexOf('/'));
            else if (!string.IsNullOrEmpty(aktuell))
            {
                // Array.Find returns the first match in list order, so with nested folders the
                // category listed earlier wins.
                Kategorie k = Array.Find(e.Kategorien.ToArray(), x => aktuell.StartsWith(x.Ordner, StringComparison.OrdinalIgnoreCase));
                if (k != null) startwert = "kat:" + k.Name;
            }
            KategorienFuellen(startwert);
        }

        /// <summary>
        /// Scales a layout value and rounds it. At sk 1.25, 470 becomes 587.5, which rounds to the
        /// even 588.
        /// </summary>
        private int S(float v) { return (int)Math.Round(v * sk); }

        private void KategorienFuellen(string wahl)
        {
            List<string> werte = new List<string> { "bib:modern", "bib:retro" };
            List<string> texte = new List<string> { Texte.Get("stil_modern"), Texte.Get("stil_retro") };
            foreach (Kategorie k in e.Kategorien) { werte.Add("kat:" + k.Name); texte.Add(k.Name); }
            kategorie.Werte = werte.ToArray();
            kategorie.Texte_ = texte.ToArray();
            // An unknown value gives IndexOf -1, which falls back to the first entry.
            kategorie.Index = Math.Max(0, werte.IndexOf(wahl));
            kategorie.Invalidate();
            // Fills the grid for the selected entry directly.
            Zeigen(werte[kategorie.Index]);
        }

        private void Zeigen(string wert)
        {
            hinweis.Visible = false;
            // Library entries list every name under the chosen prefix, giving keys such as
            // "bib:modern/name".
            if (wert.StartsWith("bib:", StringComparison.Ordinal))
                raster.Kennungen = Symbolbibliothek.Namen().Select(n => wert + "/" + n).ToList();
            else
            {
                Kategorie k = Array.Find(e.Kategorien.ToArray(), x => "kat:" + x.Name == wert);
                Cursor = Cursors.WaitCursor;
                // The category's source and folder are passed to Bibliotheken.Nachziehen before
                // the scan. Any error there is ignored, so the existing folder contents are still
                // shown.
                if (k != null) { try { Bibliotheken.Nachziehen(k.Quelle, k.Ordner); } catch { } }
                raster.Kennungen = k == null ? new List<string>() : Symbole.InOrdner(k.Ordner);
                Cursor = Cursors.Default;
                // An empty result shows the hint over the grid instead.
                if (raster.Kennungen.Count == 0)
                { hinweis.Text = Texte.Get("kategorie_leer"); hinweis.Visible = true; }
            }
            raster.Neu();
        }

        private void KategorieAnlegen()
        {
            string name = Dialoge.Frage(this, t, sk, Texte.Get("kategorie_neu"), Texte.Get("kategorie_name"), "");
            // A cancelled prompt (null) or a blank name stops here without any change.
            if (string.IsNullOrWhiteSpace(name)) return;
            using (FolderBrowserDialog ordner = new FolderBrowserDialog { Description = Texte.Get("kategorie_ordner") })
            {
                if (ordner.ShowDialog(this) != DialogResult.OK) return;
                // A category with the same name, compared with case, is replaced. It stays if
                // Anlegen throws.
                Cursor = Cursors.WaitCursor;
                // The new category is appended, so it appears after every earlier one in the list.
                try { Kategorie neu = Bibliotheken.Anlegen(name, ordner.SelectedPath); e.Kategorien.RemoveAll(k => k.Name == name); e.Kategorien.Add(neu); }
                finally { Cursor = Cursors.Default; }
            }
            // Save errors are ignored, and the change stays in memory for this session.
            try { e.Speichern(); } catch { }
            // Selects the new category by name; because duplicates were removed, this is the one
            // just added.
            KategorienFuellen("kat:" + name);
        }

        private void KategorieEntfernen()
        {
            int i = kategorie.Index;
            // Indices 0 and 1 are the libraries and cannot be removed; index 2 is e.Kategorien[0].
            if (i < 2 || i - 2 >= e.Kategorien.Count) return;
            e.Kategorien.RemoveAt(i - 2);
            try { e.Speichern(); } catch { }
            // Afterwards the modern library is selected.
            KategorienFuellen("bib:modern");
        }

        private void DateiWaehlen()
        {
            using (OpenFileDialog o = new OpenFileDialog { Filter = Texte.Get("symbol_filter") })
            {
                if (o.ShowDialog(this) != DialogResult.OK) return;
                string datei = o.FileName;
                string endung = Path.GetExtension(datei).ToLowerInvariant();
                // Collection files are not taken directly. Every icon in them is shown as a
                // "file,N" key for the user to pick, and the dialog stays open.
                if (endung == ".dll" || endung == ".exe" || endung == ".icl")
                {
                    // ein Symbol innerhalb der Datei: alle anbieten
                    raster.Kennungen = new List<string>();
                    int anzahl = Native.ExtractIconEx(datei, -1, null, null, 0);
                    for (int i = 0; i < anzahl; i++) raster.Kennungen.Add(datei + "," + i);
                    raster.Neu();
                    // The hint appears only when the file has no icons; the grid's previous
                    // selection is left as it was.
                    hinweis.Visible = raster.Kennungen.Count == 0;
                    hinweis.Text = Texte.Get("kategorie_leer");
                    return;
                }
                // Any other file is taken as the choice and closes the dialog with OK.
                Ergebnis = Bibliotheken.Sichern(datei);
                DialogResult = DialogResult.OK;
            }
        }
    }
}
