// Stand-in for RobotStudio's SDK: namespaces the add-in imports without using a type from them.
namespace ABB.Robotics { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.Controllers { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.Controllers.MotionDomain { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.Controllers.ConfigurationDomain { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.Controllers.ResourcesDomain { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.ObjectStudio { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.RobotStudio.Model { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.RobotStudio.ReferenceSystems { internal static class NamespacePlaceholder { } }
namespace ABB.Robotics.RobotStudio.Stations.SafeMove { internal static class NamespacePlaceholder { } }
namespace RobotStudio.API.Undo { internal static class NamespacePlaceholder { } }
namespace RobotStudio.API.Compatibility.Colors { internal static class NamespacePlaceholder { } }
namespace RobotStudio.UI.Controls.Operations { internal static class NamespacePlaceholder { } }
namespace RobotStudio.UI.Controls.GraphicsViewport.Events { internal static class NamespacePlaceholder { } }
namespace RobotStudio.Services.RobApi.VirtualController { internal static class NamespacePlaceholder { } }
namespace RobotStudio.Services.RobApi.Desktop { internal static class NamespacePlaceholder { } }
namespace RobotStudio.Services.RobApi.Rapid { internal static class NamespacePlaceholder { } }
