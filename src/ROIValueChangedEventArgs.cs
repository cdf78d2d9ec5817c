using System;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Provides data for an ROIValueChanged event.
    /// </summary>
    public class ROIValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are stored as given, with no null check or copy. oldROI and newROI may
        /// share lists with their callers.
        /// </summary>
        public ROIValueChangedEventArgs(Legacy.LastEventData lastEventData, Legacy.ROIDescriptor oldROI, Legacy.ROIDescriptor newROI )
        {
            this.lastEventData = lastEventData;
            this.oldROI = oldROI;
            this.newROI = newROI;
        }

        /// <summary>
        /// Backward compatible information about the last event that occurred to change the ROI.
        /// </summary>
        public Legacy.LastEventData lastEventData;

        /// <summary>
        /// Backward compatible ROI information before the change occurred.
        /// </summary>
        public Legacy.ROIDescriptor oldROI;
        
        /// <summary>
        /// Backward compatible information about the ROI after the change.
        /// </summary>
        public Legacy.ROIDescriptor newROI;
    }
}
