/*
 * Defines a two-value on/off switch within the debug console namespace.
 */
using System.Windows.Forms;

namespace DraviDor.DebugConsole
{
    public enum OnOff
    {
        on,
        off
    }
}
