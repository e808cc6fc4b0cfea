/*
 * Two enums name line-ending and handshake choices; they carry no behaviour themselves.
 */
using System.IO.Ports;
using System.Windows.Forms;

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
