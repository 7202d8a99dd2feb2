using System.Windows.Controls;

namespace DraviDor.View
{
    /// <summary>
    /// A button of the clip screen's button row. It keeps the look of a plain Button.
    /// </summary>
    public class IconButton : Button
    {
    }
}
