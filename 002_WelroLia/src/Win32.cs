/*
 * P/Invoke declarations from user32 for converting a window's client coordinates to screen
 * coordinates and for moving and resizing a window by its handle. POINT mirrors the native layout
 * of two ints.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

internal static class Win32
{
    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

    [DllImport("user32.dll")]
    internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public POINT(Point pt) : this(Convert.ToInt32(pt.X), Convert.ToInt32(pt.Y))
        {
        }
    }
}
