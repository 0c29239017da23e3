/*
 * Native window placement record with fields laid out in declaration order, for passing to Win32
 * placement calls.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace TallaTec
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
