/*
 * Checks the Legacy ROI descriptor text format and the equality checks on descriptors and on last
 * event data. Descriptors are parsed from a two-contour string, changed in one place, and compared
 * back against a freshly parsed copy.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.VisionCommon;
using Xunit;

namespace NationalInstruments.VisionCommon.Tests
{
    /// <summary>
    /// The ROI descriptor strings that DisplayControl.ROIDataUpdater takes, and the last event
    /// data that the ROIs report.
    /// </summary>
    public class LegacyTests
    {
        /// <summary>
        /// Each contour lists its ROI type, its contour type, and then x,y pairs with a trailing
        /// comma. Type 1 is read as Point and type 10 as OpenPolyline.
        /// </summary>
        private const string TwoContours =
            "[Contour][ROIType]1;[ContourType]0;[Points]5,6,;" +
            "[Contour][ROIType]10;[ContourType]0;[Points]1,2,3,4,7,8,;";

        [Fact]
        public void DeserializeROIDescriptorReadsEveryContour()
        {
            Legacy.ROIDescriptor descriptor = Legacy.DeserializeROIDescriptor(TwoContours);

            // A parsed non-empty string leaves globalRect null. An empty string gives a non-null
            // one, as the empty-string test below shows.
            Assert.Null(descriptor.globalRect);
            Assert.Equal(2, descriptor.contours.Count);
            Assert.Equal((uint)Legacy.ROIType.Point, descriptor.contours[0].roiType);
            Assert.Equal(new List<int> { 5, 6 }, descriptor.contours[0].points);
            Assert.Equal((uint)Legacy.ROIType.OpenPolyline, descriptor.contours[1].roiType);
            Assert.Equal(0u, descriptor.contours[1].contourType);
            Assert.Equal(new List<int> { 1, 2, 3, 4, 7, 8 }, descriptor.contours[1].points);
        }

        [Fact]
        public void SerializedDescriptorReadsBackEqual()
        {
            Legacy.ROIDescriptor descriptor = Legacy.DeserializeROIDescriptor(TwoContours);

            string serialized = Legacy.SerializeROIDescriptor(descriptor);

            // Serializing gives back the exact input text, including the trailing commas, so any
            // change to the written format breaks this round trip.
            Assert.Equal(TwoContours, serialized);
            Assert.True(descriptor.DeepCompareEqual(Legacy.DeserializeROIDescriptor(serialized)));
        }

        [Fact]
        public void EmptyStringGivesNoContoursAndKeepsTheGlobalRectangle()
        {
            Legacy.ROIDescriptor descriptor = Legacy.DeserializeROIDescriptor(string.Empty);

            Assert.Empty(descriptor.contours);
            Assert.NotNull(descriptor.globalRect);
            // A null descriptor serializes to the empty string instead of throwing.
            Assert.Equal(string.Empty, Legacy.SerializeROIDescriptor(null));
        }

        [Fact]
        public void DeepCompareEqualTellsChangedPointsAndOrder()
        {
            Legacy.ROIDescriptor descriptor = Legacy.DeserializeROIDescriptor(TwoContours);

            Legacy.ROIDescriptor movedPoint = Legacy.DeserializeROIDescriptor(TwoContours);
            // Index 5 is the y of the third point of the polyline, so 8 becomes 9.
            movedPoint.contours[1].points[5] = 9;
            Assert.False(descriptor.DeepCompareEqual(movedPoint));

            Legacy.ROIDescriptor reordered = Legacy.DeserializeROIDescriptor(TwoContours);
            // Reversing the contours while keeping every value makes them unequal, so the
            // comparison depends on order.
            reordered.contours.Reverse();
            Assert.False(descriptor.DeepCompareEqual(reordered));

            Legacy.ROIDescriptor fewer = Legacy.DeserializeROIDescriptor(TwoContours);
            fewer.contours.RemoveAt(1);
            Assert.False(descriptor.DeepCompareEqual(fewer));

            // A new descriptor with no contours is not equal to the parsed one, and a null
            // descriptor is not equal either.
            Assert.False(descriptor.DeepCompareEqual(new Legacy.ROIDescriptor()));
            Assert.False(descriptor.DeepCompareEqual(null));
        }

        [Fact]
        public void NonNumberInAContourThrows()
        {
            // A letter in the ROI type or in a point coordinate throws FormatException instead of
            // being skipped.
            Assert.Throws<FormatException>(() => Legacy.DeserializeROIDescriptor("[Contour][ROIType]x;[Points]1,2,;"));
            Assert.Throws<FormatException>(() => Legacy.DeserializeROIDescriptor("[Contour][ROIType]1;[Points]1,y,;"));
        }

        [Fact]
        public void LastEventDataDeepCompareEqualComparesEveryField()
        {
            // The factory builds new lists on every call, so changing one instance below leaves
            // the instance it is compared with untouched.
            Func<Legacy.LastEventData> create = () => new Legacy.LastEventData
            {
                type = (int)Legacy.LastEventType.DrawEvent,
                tool = (int)Legacy.LastEventTool.ClosedFreenandROI,
                coordinates = new List<int> { 1, 2, 3, 4 },
                otherParameters = new List<float> { 3f, 2f }
            };

            Assert.True(create().DeepCompareEqual(create()));

            Legacy.LastEventData otherTool = create();
            otherTool.tool = (int)Legacy.LastEventTool.FreehandROI;
            Assert.False(create().DeepCompareEqual(otherTool));

            Legacy.LastEventData otherCoordinates = create();
            otherCoordinates.coordinates[0] = 0;
            Assert.False(create().DeepCompareEqual(otherCoordinates));

            Legacy.LastEventData otherParameters = create();
            otherParameters.otherParameters[1] = 5f;
            Assert.False(create().DeepCompareEqual(otherParameters));

            Assert.False(create().DeepCompareEqual(null));
        }
    }
}
