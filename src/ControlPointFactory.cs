using System.Windows.Data;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// The possible types of control point.
    /// </summary>
    internal enum ControlPointType
    {
        /// <summary>
        /// Use only in calls to <see cref="ControlPointFactory.CreateAndBind"/>.
        /// </summary>
        Move,
        /// <summary>
        /// Use only in calls to <see cref="ControlPointFactory.CreateAndBind"/>.
        /// </summary>
        Resize,
        /// <summary>
        /// Use only in calls to <see cref="ControlPointFactory.CreateAndBind"/>.
        /// </summary>
        Rotate
    }

    /// <summary>
    /// Provides a method to create control points of the required type and setup the data binding to the owning ROI.
    /// </summary>
    internal static class ControlPointFactory
    {
        /// <summary>
        /// Creates and binds a new control point of the required type.
        /// </summary>
        /// <param name="type">The required type of control point.</param>
        /// <param name="bindingSource">The owning ROI which will be the source of binding data.</param>
        /// <returns></returns>
        public static ControlPointBase CreateAndBind(ControlPointType type, ROIElement bindingSource)
        {
            // An enum value outside the defined cases returns null, and callers must check for it.
            ControlPointBase control = null;

            switch (type)
            {
                case ControlPointType.Move:
                    control = new MoveControlPoint();
                    break;
                case ControlPointType.Resize:
                    control = new ResizeControlPoint();
                    break;
                case ControlPointType.Rotate:
                    control = new RotateControlPoint();
                    break;
                default:
                    return null;
            }

            // The binding uses the property's registered name as its path, so the control point
            // follows the owning ROI's zoom level from then on. This lets handles keep a constant
            // on-screen size.
            Binding zoomBinding = new Binding(ROIElement.ZoomLevelProperty.Name);
            zoomBinding.Source = bindingSource;
            control.SetBinding(ControlPointBase.ZoomLevelProperty, zoomBinding);

            return control;
        }
    }
}
