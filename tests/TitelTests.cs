/*
 * Checks the title-bar helper. It covers which window classes count as drawing their own caption,
 * which process names count as remote sessions, and which windows count as explorer windows. It
 * also covers where the strip sits beside a caption button and how it is kept on the monitor. The
 * caption-button scan must find a dash mark but not a box mark in a drawn bitmap.
 */
using System;
using System.Drawing;
using Xunit;

namespace DalnoNia.Tests
{
    public class TitelTests
    {
        [Fact]
        public void WelcheFensterEineLeisteBekommen()
        {
            // SelbstGezeichnet is true for these four classes and false for the others, including
            // an empty class name.
            foreach (string kl in new[] { "Chrome_WidgetWin_1", "MozillaWindowClass", "OpusApp", "XLMAIN" })
                Assert.True(Waechter.SelbstGezeichnet(kl), kl);
            foreach (string kl in new[] { "CabinetWClass", "Notepad", "WindowsForms10.Window.8.app.0.1", "#32770", "" })
                Assert.False(Waechter.SelbstGezeichnet(kl), kl);
            // The upper-case name is found as well, so lookups in RemoteProzesse ignore case.
            foreach (string pr in new[] { "mstsc.exe", "msrdc.exe", "wfica32.exe", "CDViewer.exe", "MSTSC.EXE" })
                Assert.Contains(pr, Waechter.RemoteProzesse);
            Assert.DoesNotContain("explorer.exe", Waechter.RemoteProzesse);
            // Only the pairing of explorer.exe with CabinetWClass counts; the same process with
            // the taskbar class does not.
            Assert.True(Waechter.ExplorerFenster(new Lage { Prozess = "explorer.exe", Klasse = "CabinetWClass" }));
            foreach (var (proz, klasse) in new[] { ("notepad.exe", "Notepad"), ("explorer.exe", "Shell_TrayWnd"), ("mmc.exe", "MMCMainFrame") })
                Assert.False(Waechter.ExplorerFenster(new Lage { Prozess = proz, Klasse = klasse }));
        }

        [Fact]
        public void LeisteLinksNebenDemKnopfAufSeinerMitte()
        {
            var monitor = new Native.RECT { L = 0, T = 0, R = 1920, B = 1080 };
            var knopf = new Rectangle(1700, 10, 46, 32);
            // The 120 px strip ends 4 px left of the button at x 1700, so x = 1576. It is centred
            // vertically on the 32 px button: 10 + (32 − 28) / 2 = 12.
            Point p = Waechter.LeisteAmKnopf(knopf, new Size(120, 28), 1f, monitor);
            Assert.Equal(new Point(1700 - 4 - 120, 12), p);
            // Kept on the monitor: a tall strip at the top edge starts at the top.
            Assert.Equal(0, Waechter.LeisteAmKnopf(new Rectangle(1700, 0, 46, 20), new Size(120, 60), 1f, monitor).Y);
            // Beside a button at x 50 the strip would start at −74, so it is clamped to the
            // monitor's left edge.
            Assert.Equal(0, Waechter.LeisteAmKnopf(new Rectangle(50, 10, 46, 32), new Size(120, 28), 1f, monitor).X);
        }

        [Fact]
        public void StrichWirdGefundenKastenNicht()
        {
            // The caption buttons as the probe window draws them: 69 px columns, marks centred at y 33.
            using (var bild = new Bitmap(900, 600))
            {
                using (Graphics g = Graphics.FromImage(bild))
                using (var pen = new Pen(Color.White, 1))
                {
                    g.Clear(Color.FromArgb(32, 32, 36));
                    g.DrawLine(pen, 727 - 7, 33, 727 + 7, 33);
                    g.DrawRectangle(pen, 796 - 7, 33 - 7, 15, 15);
                    g.DrawLine(pen, 866 - 7, 26, 866 + 7, 40);
                    g.DrawLine(pen, 866 - 7, 40, 866 + 7, 26);
                }
                var ganz = new Native.RECT { L = 100, T = 50, R = 1000, B = 650 };
                // oben covers the window's right 3 × 69 = 207 px and its top 48 px, the three
                // caption columns.
                var oben = new Native.RECT { L = 100 + 900 - 3 * 69, T = 50, R = 1000, B = 50 + 48 };
                Assert.True(TitelKnopf.StrichSuchen(ganz, oben, 1.5f, out Point mitte, bild));
                // The dash centre is reported in screen terms: the window origin (100, 50) plus
                // the drawn point (727, 33).
                Assert.Equal(new Point(100 + 727, 50 + 33), mitte);
                // This region spans only the box column, 34 px either side of x 796, so no dash is
                // found.
                var kasten = new Native.RECT { L = 100 + 796 - 34, T = 50, R = 100 + 796 + 34, B = 50 + 48 };
                Assert.False(TitelKnopf.StrichSuchen(ganz, kasten, 1.5f, out _, bild));
            }
        }
    }
}
