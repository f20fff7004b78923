/*
 * Shows the Windows shell context menu of a folder or shell::: target, appends the caller's own
 * entries, and runs whatever the user picks. Each public method takes the same path: parse the
 * target into a PIDL, bind to its parent folder, ask that folder for the IContextMenu of the last
 * item, and let it fill a fresh popup menu with command IDs from 1 to 0x7FFF. Zeigen tracks that
 * menu through a hidden Empfaenger window, which forwards submenu messages to IContextMenu2/3,
 * then runs either an own action or the shell command. ProbePunkte and ProbeAusfuehren build the
 * same menu to list top-level labels or to invoke one entry by its label.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Das Windows-Kontextmenü eines Ziels (Shell-Erweiterungen inbegriffen), um eigene Punkte ergänzt.
    /// </summary>
    internal static class Shellmenue
    {
        /// <summary>
        /// Shell commands take IDs 1 to 0x7FFF and own entries start at 0x8000, so the returned ID
        /// alone tells which kind was picked; own entry i gets 0x8000 + i, and shell ID 5 becomes
        /// verb offset 4.
        /// </summary>
        private const int ERSTE_SHELL_ID = 1, LETZTE_SHELL_ID = 0x7FFF, ERSTE_EIGENE_ID = 0x8000;
        private const uint CMF_NORMAL = 0x00000000, CMF_CANRENAME_AUS = 0x00000000;
        private const uint MF_STRING = 0x00000000, MF_SEPARATOR = 0x00000800, MF_BYPOSITION = 0x00000400;
        /// <summary>
        /// TPM_RETURNCMD makes TrackPopupMenuEx return the chosen ID, or 0 when the menu is
        /// dismissed, instead of posting WM_COMMAND to the owner window.
        /// </summary>
        private const uint TPM_RETURNCMD = 0x0100, TPM_RIGHTBUTTON = 0x0002;
        private const int CMIC_MASK_UNICODE = 0x00004000, CMIC_MASK_PTINVOKE = 0x20000000;

        /// <summary>
        /// Field order must match the native CMINVOKECOMMANDINFOEX; the ANSI strings are marshalled
        /// as LPStr, and the wide ones follow CharSet.Unicode. cbSize, taken from Marshal.SizeOf,
        /// tells the handler that the extended layout is present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CMINVOKECOMMANDINFOEX
        {
            public int cbSize, fMask;
            public IntPtr hwnd, lpVerb;
            [MarshalAs(UnmanagedType.LPStr)] public string lpParameters;
            [MarshalAs(UnmanagedType.LPStr)] public string lpDirectory;
            public int nShow, dwHotKey;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.LPStr)] public string lpTitle;
            public IntPtr lpVerbW;
            public string lpParametersW, lpDirectoryW, lpTitleW;
            public POINT ptInvoke;
        }
        [StructLayout(LayoutKind.Sequential)] private struct POINT { public int x, y; }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)] private static extern int SHParseDisplayName(string name, IntPtr pbc, out IntPtr pidl, uint sfgaoIn, out uint sfgaoOut);
        [DllImport("shell32.dll")] private static extern int SHBindToParent(IntPtr pidl, ref Guid riid, out IShellFolder ppv, out IntPtr pidlLast);
        [DllImport("user32.dll")] private static extern IntPtr CreatePopupMenu();
        [DllImport("user32.dll")] private static extern bool DestroyMenu(IntPtr h);
        [DllImport("user32.dll")] private static extern int GetMenuItemCount(IntPtr h);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern bool AppendMenu(IntPtr h, uint flags, UIntPtr id, string text);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetMenuString(IntPtr h, uint item, System.Text.StringBuilder s, int max, uint flags);
        [DllImport("user32.dll")] private static extern int TrackPopupMenuEx(IntPtr h, uint flags, int x, int y, IntPtr hwnd, IntPtr tpm);
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr h);
        [DllImport("user32.dll")] private static extern uint GetMenuItemID(IntPtr h, int pos);

        /// <summary>
        /// COM interop maps these methods by vtable position, so reordering or inserting a member
        /// shifts every slot after it; GetUIObjectOf is the only one called.
        /// </summary>
        [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellFolder
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr eaten, out IntPtr pidl, IntPtr attr);
            void EnumObjects(IntPtr hwnd, int flags, out IntPtr e);
            void BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            void CreateViewObject(IntPtr hwnd, ref Guid riid, out IntPtr ppv);
            void GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgf);
            [PreserveSig] int GetUIObjectOf(IntPtr hwnd, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgf, [MarshalAs(UnmanagedType.Interface)] out object ppv);
        }
        [ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IContextMenu
        {
            [PreserveSig] int QueryContextMenu(IntPtr hmenu, uint index, uint idFirst, uint idLast, uint flags);
            [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFOEX info);
            [PreserveSig] int GetCommandString(UIntPtr idCmd, uint type, IntPtr reserved, IntPtr name, uint cch);
        }
        /// <summary>
        /// Inherited IContextMenu methods are declared again because an IUnknown-based interop
        /// interface needs its complete vtable in order.
        /// </summary>
        [ComImport, Guid("000214F4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IContextMenu2
        {
            [PreserveSig] int QueryContextMenu(IntPtr hmenu, uint index, uint idFirst, uint idLast, uint flags);
            [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFOEX info);
            [PreserveSig] int GetCommandString(UIntPtr idCmd, uint type, IntPtr reserved, IntPtr name, uint cch);
            [PreserveSig] int HandleMenuMsg(int msg, IntPtr wParam, IntPtr lParam);
        }
        [ComImport, Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IContextMenu3
        {
            [PreserveSig] int QueryContextMenu(IntPtr hmenu, uint index, uint idFirst, uint idLast, uint flags);
            [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFOEX info);
            [PreserveSig] int GetCommandString(UIntPtr idCmd, uint type, IntPtr reserved, IntPtr name, uint cch);
            [PreserveSig] int HandleMenuMsg(int msg, IntPtr wParam, IntPtr lParam);
            [PreserveSig] int HandleMenuMsg2(int msg, IntPtr wParam, IntPtr lParam, out IntPtr result);
        }

        /// <summary>
        /// Ein Fenster, das die Meldungen der Untermenüs an die Shell-Erweiterung weiterreicht — ohne das bleiben
        /// deren Untermenüs leer.
        /// </summary>
        private sealed class Empfaenger : NativeWindow
        {
            public IContextMenu2 Menue2;
            public IContextMenu3 Menue3;
            /// <summary>
            /// IContextMenu3 is preferred because it also handles WM_MENUCHAR and returns an
            /// LRESULT. If it does not return S_OK, the message goes to default handling, and
            /// Menue2 is not tried. Menue2 is used only when Menue3 is null or the message is
            /// outside the forwarded set.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                const int WM_MENUCHAR = 0x120, WM_DRAWITEM = 0x2B, WM_MEASUREITEM = 0x2C, WM_INITMENUPOPUP = 0x0117;
                if (Menue3 != null && (m.Msg == WM_MENUCHAR || m.Msg == WM_DRAWITEM || m.Msg == WM_MEASUREITEM || m.Msg == WM_INITMENUPOPUP))
                {
                    if (Menue3.HandleMenuMsg2(m.Msg, m.WParam, m.LParam, out IntPtr r) == 0) { m.Result = r; return; }
                }
                else if (Menue2 != null && (m.Msg == WM_INITMENUPOPUP || m.Msg == WM_DRAWITEM || m.Msg == WM_MEASUREITEM) && Menue2.HandleMenuMsg(m.Msg, m.WParam, m.LParam) == 0)
                { m.Result = IntPtr.Zero; return; }
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Removes only "shell:" (6 characters), so "shell:::{…}" becomes "::{…}", the form
        /// SHParseDisplayName accepts for shell namespace objects.
        /// </summary>
        private static string ShellName(string ziel) =>
            ziel.StartsWith("shell:::", StringComparison.OrdinalIgnoreCase) ? ziel.Substring(6) : ziel;

        /// <summary>Ob ein Eintrag das Shell-Kontextmenü bekommt: Ordner oder shell:::-Ziele, keine Stapel und Trenner.</summary>
        public static bool Passt(Eintrag x) =>
            x != null && !x.IstStapel && !x.IstTrenner && !string.IsNullOrEmpty(x.Ziel)
            && (x.Ziel.StartsWith("shell:::", StringComparison.OrdinalIgnoreCase) || System.IO.Directory.Exists(x.Ziel));

        /// <summary>Shell-Menü am Bildschirm-Punkt zeigen; eigene Punkte unten angehängt.</summary>
        public static bool Zeigen(string ziel, Point bildschirm, List<ValueTuple<string, Action>> eigene)
        {
            IntPtr pidl = IntPtr.Zero, menue = IntPtr.Zero;
            IContextMenu cm = null;
            bool eigenerPunkt = false;
            // Created before the try block so the finally block can test its Handle; that handle
            // stays zero if an early return comes before CreateHandle.
            var fenster = new Empfaenger();
            try
            {
                // A failed parse or a null PIDL ends the call with false before anything is
                // allocated.
                if (SHParseDisplayName(ShellName(ziel), IntPtr.Zero, out pidl, 0, out _) != 0 || pidl == IntPtr.Zero) return false;
                var iid = typeof(IShellFolder).GUID;
                // kind points into pidl itself, so it is not freed separately and is valid only
                // until pidl is freed in finally.
                if (SHBindToParent(pidl, ref iid, out IShellFolder folder, out IntPtr kind) != 0) return false;
                var iidM = typeof(IContextMenu).GUID;
                // The menu is requested for the single child item relative to its parent folder.
                if (folder.GetUIObjectOf(IntPtr.Zero, 1, new[] { kind }, ref iidM, IntPtr.Zero, out object o) != 0 || o == null) return false;
                cm = (IContextMenu)o;
                menue = CreatePopupMenu();
                // The result is not checked, so a handler that adds nothing leaves an empty menu;
                // the separator test on the next line relies on that count.
                cm.QueryContextMenu(menue, 0, ERSTE_SHELL_ID, LETZTE_SHELL_ID, CMF_NORMAL);
                // The separator appears only when both shell items and own entries exist.
                if (eigene.Count > 0 && GetMenuItemCount(menue) > 0) AppendMenu(menue, MF_SEPARATOR, UIntPtr.Zero, null);
                // A null label becomes a separator but still uses index i, so the ID of each own
                // entry stays equal to 0x8000 plus its list position.
                for (int i = 0; i < eigene.Count; i++)
                    if (eigene[i].Item1 == null) AppendMenu(menue, MF_SEPARATOR, UIntPtr.Zero, null);
                    else AppendMenu(menue, MF_STRING, (UIntPtr)(uint)(ERSTE_EIGENE_ID + i), eigene[i].Item1);
                // The as casts give null for interfaces the handler does not implement, and
                // Empfaenger then skips that interface.
                fenster.Menue2 = cm as IContextMenu2;
                fenster.Menue3 = cm as IContextMenu3;
                // The window gets default parameters and is never shown; it serves only as menu
                // owner and message target for the handlers.
                fenster.CreateHandle(new CreateParams());
                // The owner window must be in the foreground, or the menu would not close when the
                // user clicks elsewhere.
                SetForegroundWindow(fenster.Handle);
                // A dismissed menu returns 0, which lies in neither range, so nothing runs and the
                // method still returns true.
                int id = TrackPopupMenuEx(menue, TPM_RETURNCMD | TPM_RIGHTBUTTON, bildschirm.X, bildschirm.Y, fenster.Handle, IntPtr.Zero);
                // An own entry with a null action does nothing; what its action throws goes to
                // the caller, since the menu was shown.
                if (id >= ERSTE_EIGENE_ID && id - ERSTE_EIGENE_ID < eigene.Count) { eigenerPunkt = true; eigene[id - ERSTE_EIGENE_ID].Item2?.Invoke(); }
                else if (id >= ERSTE_SHELL_ID && id <= LETZTE_SHELL_ID)
                {
                    // INVOKECOMMANDINFOEX mit PTINVOKE + Unicode; lpVerbW zusätzlich zu lpVerb setzen.
                    var ici = new CMINVOKECOMMANDINFOEX
                    {
                        cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX)),
                        fMask = CMIC_MASK_UNICODE | CMIC_MASK_PTINVOKE,
                        hwnd = fenster.Handle, lpVerb = (IntPtr)(id - ERSTE_SHELL_ID), lpVerbW = (IntPtr)(id - ERSTE_SHELL_ID),
                        nShow = 1, ptInvoke = new POINT { x = bildschirm.X, y = bildschirm.Y }
                    };
                    // The HRESULT is ignored, so a shell command that fails still counts as shown.
                    cm.InvokeCommand(ref ici);
                }
                // True means the menu was shown, whether or not an entry was picked.
                return true;
            }
            catch when (!eigenerPunkt) { return false; }
            finally
            {
                // Cleanup runs on every exit path, including the early returns inside the try
                // block.
                if (menue != IntPtr.Zero) DestroyMenu(menue);
                if (pidl != IntPtr.Zero) Marshal.FreeCoTaskMem(pidl);
                if (cm != null) Marshal.ReleaseComObject(cm);
                if (fenster.Handle != IntPtr.Zero) fenster.DestroyHandle();
            }
        }

        /// <summary>Die beschrifteten Punkte der obersten Ebene des Shell-Menüs, ohne die
        /// Kaufmännische-U-Zeichen für die Buchstabentaste.</summary>
        public static List<string> ProbePunkte(string ziel)
        {
            var ausbeute = new List<string>();
            IntPtr pidl = IntPtr.Zero, menue = IntPtr.Zero;
            try
            {
                // Any failure returns the list as it stands, which at this point is empty.
                if (SHParseDisplayName(ShellName(ziel), IntPtr.Zero, out pidl, 0, out _) != 0) return ausbeute;
                var iid = typeof(IShellFolder).GUID;
                if (SHBindToParent(pidl, ref iid, out IShellFolder folder, out IntPtr kind) != 0) return ausbeute;
                var iidM = typeof(IContextMenu).GUID;
                if (folder.GetUIObjectOf(IntPtr.Zero, 1, new[] { kind }, ref iidM, IntPtr.Zero, out object o) != 0) return ausbeute;
                var cm = (IContextMenu)o;
                menue = CreatePopupMenu();
                cm.QueryContextMenu(menue, 0, ERSTE_SHELL_ID, LETZTE_SHELL_ID, CMF_NORMAL);
                // Only top-level positions are read; a submenu entry yields its own label, but its
                // children are not listed.
                int n = GetMenuItemCount(menue);
                for (int i = 0; i < n; i++)
                {
                    // The 256-character buffer truncates longer labels, and separators give an
                    // empty string.
                    var name = new System.Text.StringBuilder(256); GetMenuString(menue, (uint)i, name, name.Capacity, MF_BYPOSITION);
                    // Every '&' is removed, so a literal "&&" also disappears; "&Öffnen" becomes
                    // "Öffnen".
                    if (name.Length > 0) ausbeute.Add(name.ToString().Replace("&", ""));
                }
                Marshal.ReleaseComObject(cm);
            }
            catch { }
            finally
            {
                if (menue != IntPtr.Zero) DestroyMenu(menue);
                if (pidl != IntPtr.Zero) Marshal.FreeCoTaskMem(pidl);
            }
            // An exception partway through returns the labels collected so far.
            return ausbeute;
        }

        /// <summary>Einen beschrifteten Punkt des Standardmenüs über INVOKECOMMANDINFOEX auslösen.</summary>
        public static bool ProbeAusfuehren(string ziel, string punkt)
        {
            IntPtr pidl = IntPtr.Zero, menue = IntPtr.Zero;
            IContextMenu cm = null;
            try
            {
                if (SHParseDisplayName(ShellName(ziel), IntPtr.Zero, out pidl, 0, out _) != 0) return false;
                var iid = typeof(IShellFolder).GUID;
                if (SHBindToParent(pidl, ref iid, out IShellFolder folder, out IntPtr kind) != 0) return false;
                var iidM = typeof(IContextMenu).GUID;
                if (folder.GetUIObjectOf(IntPtr.Zero, 1, new[] { kind }, ref iidM, IntPtr.Zero, out object o) != 0) return false;
                cm = (IContextMenu)o;
                menue = CreatePopupMenu();
                cm.QueryContextMenu(menue, 0, ERSTE_SHELL_ID, LETZTE_SHELL_ID, CMF_NORMAL);
                // The comparison is exact and case-sensitive after the '&' removal, and the first
                // matching label is invoked.
                for (int i = 0; i < GetMenuItemCount(menue); i++)
                {
                    var name = new System.Text.StringBuilder(256); GetMenuString(menue, (uint)i, name, name.Capacity, MF_BYPOSITION);
                    if (name.ToString().Replace("&", "") != punkt) continue;
                    int id = (int)GetMenuItemID(menue, i);
                    // Unlike Zeigen, no owner window and no invoke point are set, so only
                    // CMIC_MASK_UNICODE is passed.
                    var ici = new CMINVOKECOMMANDINFOEX { cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX)), fMask = CMIC_MASK_UNICODE, lpVerb = (IntPtr)(id - ERSTE_SHELL_ID), lpVerbW = (IntPtr)(id - ERSTE_SHELL_ID), nShow = 1 };
                    // Returns true only when the handler reports S_OK.
                    return cm.InvokeCommand(ref ici) == 0;
                }
                return false;
            }
            catch { return false; }
            finally
            {
                if (menue != IntPtr.Zero) DestroyMenu(menue);
                if (pidl != IntPtr.Zero) Marshal.FreeCoTaskMem(pidl);
                if (cm != null) Marshal.ReleaseComObject(cm);
            }
        }
    }
}
