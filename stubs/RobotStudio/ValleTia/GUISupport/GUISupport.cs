// Stand-in for RobotStudio's SDK: the feature level and tree image overlays (ValleTia.GUISupport).
using System.Windows.Media;

namespace ValleTia.GUISupport
{
    /// <summary>Product feature levels (several spellings from different SDK versions); Basic is RobotStudio without a licence.</summary>
    public enum FeatureLevel
    {
        NONE,
        None = NONE,
        Basic,
        Free,
        Academic,
        User,
        EndUsers,
        Release,
        LevelA,
        Premium
    }

    public static class AppConfiguration
    {
        /// <summary>The licensed feature level. Default Basic: no licence, so what is gated behind a licensed level stays off.</summary>
        public static FeatureLevel FeatureLevel { get; set; } = FeatureLevel.Basic;
    }

    public enum TreeImageOverlay
    {
        CancelIcon,
        CycleErrorOverlay16,
        Error8,
        InformationIcon,
        PointsViewDenied,
        Warning,
        Warning8
    }

    public static class TreeImageHelper
    {
        /// <summary>Returns the image with the overlay drawn on it; here the image is returned unchanged.</summary>
        public static ImageSource AddOverlay(ImageSource image, TreeImageOverlay overlay) => image;
    }
}
