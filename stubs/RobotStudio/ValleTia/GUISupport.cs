// Stand-in for RobotStudio's SDK: the feature level and tree image overlays (ValleTia.GUISupport).
using System.Windows.Media;

namespace ValleTia.GUISupport
{
    /// <summary>Product feature levels (several spellings from different SDK versions); Premium is the full product.</summary>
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
        /// <summary>The licensed feature level; set by the host. Default Premium: no feature is switched off.</summary>
        public static FeatureLevel FeatureLevel { get; set; } = FeatureLevel.Premium;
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
