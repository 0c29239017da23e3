/*
 * Mirrors the Win32 WINDOWPLACEMENT structure field for field, so the field order must stay as it
 * is to keep that correspondence.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Support;
using Timer = System.Threading.Timer;

namespace TallaTec.Ui
{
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
