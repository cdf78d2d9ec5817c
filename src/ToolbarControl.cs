using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Toolbar control that offers the interactive tools of the <see cref="DisplayControl" />.
    /// </summary>
    public class ToolbarControl : Control
    {
    }
}
