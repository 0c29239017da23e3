/*
 * Keeps where a window was (position, size, maximized) between runs: GetPlacement gives the
 * window's Win32 placement as XML for a setting, SetPlacement puts a window back there. Also the
 * window extension that hides the minimize and maximize buttons of dialogs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using TallaTec.Ui;

namespace TallaTec
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public static class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        private static readonly XmlSerializer SERIALIZER = new XmlSerializer(typeof(WINDOWPLACEMENT));

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>Call from OnSourceInitialized; an empty or broken placement leaves the window where it is.</summary>
        public static void SetPlacement(Window window, string placementXml)
        {
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            try
            {
                WINDOWPLACEMENT placement;
                using (var reader = new StringReader(placementXml))
                {
                    placement = (WINDOWPLACEMENT) SERIALIZER.Deserialize(reader);
                }
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;
                SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        /// <summary>Call from Closing, while the window still has its handle.</summary>
        public static string GetPlacement(Window window)
        {
            try
            {
                GetWindowPlacement(new WindowInteropHelper(window).Handle, out var placement);
                using (var writer = new StringWriter())
                {
                    SERIALIZER.Serialize(writer, placement);
                    return writer.ToString();
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                return "";
            }
        }
    }

    public static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        /// <summary>Call once the window has its handle (OnSourceInitialized).</summary>
        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            try
            {
                var hwnd = new WindowInteropHelper(window).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }
    }
}
