using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Contains data and methods used to maintain backward compatibility with LabVIEW Vision ROIs
    /// </summary>
    public static class Legacy
    {
        /// <summary>
        /// Serializes a backward compatible ROIDescriptor to a string.
        /// </summary>
        /// <param name="desc">The ROIDescriptor to serialize.</param>
        /// <returns></returns>
        public static string SerializeROIDescriptor(ROIDescriptor desc)
        {
            // An empty result means a null descriptor or one with no contours; both deserialize to
            // a descriptor with no contours.
            StringBuilder sb = new StringBuilder();

            if (desc != null)
            {
                foreach (Contour c in desc.contours)
                {
                    // Each contour is written as
                    // "[Contour][ROIType]n;[ContourType]n;[Points]a,b,...;". For example, type 3
                    // and contour type 0 with points 1,2,3,4 give
                    // "[Contour][ROIType]3;[ContourType]0;[Points]1,2,3,4,;".
                    sb.Append("[Contour]");
                    // The number is written with the current culture, and the parser reads it back
                    // with uint.Parse under the same culture.
                    sb.Append("[ROIType]" + c.roiType.ToString() + ";");
                    sb.Append("[ContourType]" + c.contourType.ToString() + ";");
                    sb.Append("[Points]");
                    // Every point is followed by a comma, including the last one. The reader drops
                    // the empty entry that this trailing comma leaves.
                    foreach (int p in c.points)
                    {
                        sb.Append(p.ToString() + ",");
                    }
                    sb.Append(';');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Deserializes a string from LabVIEW vision into a backward compatible ROIDescriptor.
        /// </summary>
        /// <param name="serializedROI">The serialized ROI.</param>
        public static ROIDescriptor DeserializeROIDescriptor(string serializedROI)
        {
            // The globalRect set up by the constructor is kept only when the string has no
            // contours. The first contour that is read sets it to null.
            ROIDescriptor desc = new ROIDescriptor();
            desc.contours = new List<Contour>();

            //look for contours
            var subStrings = Regex.Split(serializedROI, @"\[Contour\](.*?)", RegexOptions.IgnorePatternWhitespace );

            // The split leaves an empty string before the first "[Contour]" marker, and that entry
            // is skipped here. The lazy group in the split pattern matches nothing, so it adds
            // only empty entries, which are skipped too.
            foreach (string subString in subStrings)
            {
                if (!String.IsNullOrEmpty(subString))
                {
                    // A tag that is missing from the text leaves its field at the default from the
                    // Contour constructor: zero for the types and an empty list for the points.
                    Contour c = new Contour();
                    Regex roiTypeMatcher = new Regex(@"\[ROIType\](.*?);");
                    Regex contourTypeMatcher = new Regex(@"\[ContourType\](.*?);");
                    Regex pointsMatcher = new Regex(@"\[Points\](.*?);");

                    Match match = roiTypeMatcher.Match(subString);
                    if (match.Success)
                    {
                        // uint.Parse throws on text that is not a number, so one malformed contour
                        // fails the whole string.
                        c.roiType = uint.Parse(match.Groups[1].ToString());
                    }

                    match = contourTypeMatcher.Match(subString);
                    if (match.Success)
                    {
                        c.contourType = uint.Parse(match.Groups[1].ToString());
                    }

                    match = pointsMatcher.Match(subString);
                    if (match.Success)
                    {
                        c.points = new List<int>();
                        // RemoveEmptyEntries drops the trailing comma written by
                        // SerializeROIDescriptor. For example, "1,2," gives the points 1 and 2.
                        string[] points = match.Groups[1].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string point in points)
                        {
                            c.points.Add(int.Parse(point));
                        }
                    }

                    desc.contours.Add(c);
                    //clear out the global rectangle since it's supposed to represent the bounds of multple contours
                    desc.globalRect = null;
                }
            }

            return desc;
        }

        /// <summary>
        /// Converts a Rect to a List of int with values of:
        ///  0: left
        ///  1: top
        ///  2: right
        ///  3: bottom
        /// </summary>
        /// <param name="rect">the Rect to convert</param>
        /// <returns>the List</returns>
        public static List<int> RectToList(Rect rect)
        {
            // Casting to int truncates toward zero. For example, a left edge of 2.7 becomes 2 and
            // -0.5 becomes 0.
            return new List<int> { (int)rect.TopLeft.X, (int)rect.TopLeft.Y, (int)rect.BottomRight.X, (int)rect.BottomRight.Y };
        }
        
        /// <summary>
        /// Defines the types of events that occur in ROIDisplay
        /// </summary>
        public enum LastEventType
        {
            /// <summary>
            /// No event has occurred.
            /// </summary>
            NoEvent = 0,

            /// <summary>
            /// The left mouse button was clicked
            /// </summary>
            ClickEvent = 1,

            /// <summary>
            /// The left mouse button was left clicked to create a contour
            /// </summary>
            DrawEvent = 2,

            /// <summary>
            /// The mouse was released after moving a contour
            /// </summary>
            MoveEvent = 3,

            /// <summary>
            /// The mouse was released after resizing a contour
            /// </summary>
            SizeEvent = 4,

            /// <summary>
            /// The mousewheek scrolled
            /// </summary>
            ScrollEvent = 5,

            /// <summary>
            /// The Image display was activated
            /// </summary>
            ActivateEvent = 6,

            /// <summary>
            /// The Image display was closed
            /// </summary>
            CloseEvent = 7,

            /// <summary>
            /// The left mouse button was double clicked
            /// </summary>
            DoubleClickEvent = 8
        }

        /// <summary>
        /// Defines the available tools in which to maintain backward compatibility
        /// </summary>
        public enum LastEventTool
        {
            /// <summary>
            /// These numeric values are exchanged as the LastEventData.tool integer, so they must
            /// not be renumbered.
            /// </summary>
            None = 0,
            Cursor = 1,
            PointROI = 2,
            LineROI = 3,
            RectangleROI = 4,
            EllipseROI = 5,
            ClosedPolylineROI = 6,
            ClosedFreenandROI = 7,
            AnnulusROI = 8,
            RotatedRectangleROI = 9,
            ZoomIn = 10,
            Pan = 11,
            PolylineROI = 12,
            FreehandROI = 13,
            ZoomOut = 14
        }

        /// <summary>
        /// Defines the types of ROIs in which to maintain backward compatibility.
        /// </summary>
        public enum ROIType
        {
            /// <summary>
            /// The values skip 8 and 9. They are stored in Contour.roiType, so existing values must
            /// keep their numbers.
            /// </summary>
            Point = 1,
            Line = 2,
            Rectangle = 3,
            Ellipse = 4,
            ClosedPolyline = 5,
            ClosedFreehand = 6,
            Annulus = 7,
            OpenPolyline = 10,
            OpenFreehand = 11,
            RotatedRectangle = 12
        }

        /// <summary>
        /// A single backward compatible ROI, as represented in LabVIEW Vision
        /// </summary>
        public class Contour
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Contour"/> class.
            /// </summary>
            public Contour()
            {
                points = new List<int>();
            }
            /// <summary>
            /// contourType and roiType are compared by value in DeepCompareEqual, and the point
            /// order matters there as well.
            /// </summary>
            public uint contourType;
            public uint roiType;
            public List<int> points;

            /// <summary>
            /// Compares the equality of 2 contours
            /// </summary>
            /// <param name="other">a single contour to compare</param>
            /// <returns>true if equal otherwise false</returns>
            public bool DeepCompareEqual(Contour other)
            {
                // This throws if either points list is null.
                if ((other == null) ||
                    (!contourType.Equals(other.contourType)) ||
                    (!roiType.Equals(other.roiType)) ||
                    (!points.SequenceEqual(other.points)))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A descriptor whose globalRect is null differs from one whose globalRect is an empty
        /// list. A descriptor read from a string that has contours always has a null globalRect.
        /// </summary>
        public class ROIDescriptor
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ROIDescriptor"/> class.
            /// </summary>
            public ROIDescriptor()
            {
                globalRect = new List<int>();
                contours = new List<Contour>();
            }

            public List<int> globalRect;
            public List<Contour> contours;

            /// <summary>
            /// Compares the equality of 2 ROI descriptors
            /// </summary>
            /// <param name="other">the ROI descriptor to compare</param>
            /// <returns>true if equal otherwise false</returns>
            public bool DeepCompareEqual(ROIDescriptor other)
            {
                if (other == null)
                {
                    return false;
                }

                if (globalRect != null)
                {
                    // SequenceEqual throws when other.globalRect is null and this globalRect is
                    // not null.
                    if (!globalRect.SequenceEqual(other.globalRect))
                    {
                        return false;
                    }
                }
                else if (other.globalRect != null)
                {
                    return false;
                }

                // Contours are compared by position, so the same contours in a different order do
                // not compare equal.
                if (contours.Count != other.contours.Count)
                {
                    return false;
                }

                for (int i = 0; i < contours.Count; i++)
                {
                    if (!contours[i].DeepCompareEqual(other.contours[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public class LastEventData
        {
            /// <summary>
            /// type and tool hold the integer values of LastEventType and LastEventTool.
            /// </summary>
            public int type;
            public int tool;
            public List<int> coordinates;
            public List<float> otherParameters;

            public bool DeepCompareEqual(LastEventData other)
            {
                // Both the coordinates and the otherParameters lists must be non-null on both
                // sides, or SequenceEqual throws.
                if ((other == null) ||
                    (!type.Equals(other.type)) ||
                    (!tool.Equals(other.tool)) ||
                    (!coordinates.SequenceEqual(other.coordinates)) ||
                    (!otherParameters.SequenceEqual(other.otherParameters)))
                {
                    return false;
                }
                return true;
            }
        }

        public class LastEventArgs : EventArgs
        {
            public LastEventArgs(LastEventData data)
            {
                this.data = data;
            }
            
            public LastEventData data;
        }
    }
}
