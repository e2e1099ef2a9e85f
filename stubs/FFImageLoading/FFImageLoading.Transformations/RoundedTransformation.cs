// Stand-in for FFImageLoading.Transformations: the rounded-corner crop, written from the app's calls
// (XAML sets Radius, BorderHexColor and BorderSize).
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Rounds the image's corners and draws a border; held as values for whoever draws the image.</summary>
    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }

        /// <summary>The border colour as #RRGGBB or #AARRGGBB.</summary>
        public string BorderHexColor { get; set; }

        public double BorderSize { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture,
            "RoundedTransformation,radius={0},borderSize={1},borderHexColor={2}", Radius, BorderSize, BorderHexColor);
    }
}
