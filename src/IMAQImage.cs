using System.Windows.Controls;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Image element of the <see cref="DisplayControl" /> template (PART_Image) that shows the
    /// bitmap of the vision engine's image.
    /// </summary>
    public class IMAQImage : Image
    {
    }
}
