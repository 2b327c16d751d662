using System.ComponentModel;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for a viewmodel which contains a geometry
    /// </summary>
    internal interface IGeometryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the geometry
        /// </summary>
        SafeMoveCommon.Geometries.IGeometry Geometry { get; }
    }
}
