using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Toolbar control that offers the interactive tools of the <see cref="DisplayControl" />.
    /// Its template has one button per tool, whose Tag is that tool; pressing it sets
    /// <see cref="SelectedTool" />, to which a host binds DisplayControl.SelectedTool.
    /// </summary>
    public class ToolbarControl : Control
    {
        /// <summary>
        /// Identifies the SelectedTool dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedToolProperty =
            DependencyProperty.Register(
                "SelectedTool",
                typeof(ToolbarTool),
                typeof(ToolbarControl),
                new PropertyMetadata(ToolbarTool.Selection));

        /// <summary>
        /// Registers the default style of the ToolbarControl class and the handler of its buttons.
        /// </summary>
        static ToolbarControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ToolbarControl),
                new FrameworkPropertyMetadata(typeof(ToolbarControl)));
            EventManager.RegisterClassHandler(
                typeof(ToolbarControl),
                ButtonBase.ClickEvent,
                new RoutedEventHandler(OnToolButtonClick));
        }

        /// <summary>
        /// Gets/sets the SelectedTool property. This dependency property
        /// indicates the tool whose button was pressed last.
        /// </summary>
        public ToolbarTool SelectedTool
        {
            get
            {
                return (ToolbarTool)GetValue(SelectedToolProperty);
            }

            set
            {
                SetValue(SelectedToolProperty, value);
            }
        }

        /// <summary>
        /// Selects the tool of the pressed button.
        /// </summary>
        /// <param name="sender">
        /// The toolbar.
        /// </param>
        /// <param name="e">
        /// Event arguments whose source is the pressed button.
        /// </param>
        private static void OnToolButtonClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            if (button != null && button.Tag is ToolbarTool)
            {
                ((ToolbarControl)sender).SelectedTool = (ToolbarTool)button.Tag;
            }
        }
    }
}
