using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace CalvaDor
{
    public enum DelimiterKind
    {
        CR,
        LF,
        CRLF,
    }

    public enum HandsakeKind
    {
        OFF,
        HAND,
        SOFT,
    }
}
