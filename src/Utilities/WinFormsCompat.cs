using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talromex.Utilities;

public static class WinFormsCompat
{
    private const int EM_SETCUEBANNER = 0x1501;
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

    /// <summary>
    /// The cue banner message needs a window handle, so without one it is sent on HandleCreated. A
    /// wParam of 1 keeps the text visible while the box has focus. Off Windows there is no user32,
    /// so the box gets no placeholder.
    /// </summary>
    public static void SetPlaceholder(this TextBox textBox, string text, bool showWhenFocused = true)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
        if (textBox.IsHandleCreated)
            SendMessage(textBox.Handle, EM_SETCUEBANNER, showWhenFocused ? (IntPtr)1 : (IntPtr)0, text);
        else
            textBox.HandleCreated += (_, _) => SendMessage(textBox.Handle, EM_SETCUEBANNER, showWhenFocused ? (IntPtr)1 : (IntPtr)0, text);
    }
}
