using System;
using System.Reflection;
using System.Windows.Forms;

namespace DalnoNia.Tests
{
    /// <summary>Calls a control's protected event method (or WndProc), as a click, key press or message does.</summary>
    internal static class Bedienung
    {
        public static void Ausloesen(object ziel, string methode, object e)
        {
            MethodInfo m = null;
            for (Type t = ziel.GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethod(methode, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            m.Invoke(ziel, new object[] { e });
        }

        public static MouseEventArgs Maus(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
    }
}
