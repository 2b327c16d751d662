using System;

namespace SafeMove2AddIn.GUI.ViewModels
{
    /// <summary>
    /// Interface for a viewmodel with visual geometry
    /// </summary>
    internal interface IVisualGeometryViewModel
    {
        /// <summary>
        /// Raised when the geometry visibility has changed
        /// </summary>
        event EventHandler GeometryVisibilityChanged;

        /// <summary>
        /// Raised when the label visibility has changed
        /// </summary>
        event EventHandler LabelVisibilityChanged;

        /// <summary>
        /// Gets or sets whether geometry is visible
        /// </summary>
        bool IsGeometryVisible { get; set; }

        /// <summary>
        /// Gets or sets whether label is visible
        /// </summary>
        bool IsLabelVisible { get; set; }

        /// <summary>
        /// Raises the GeometryVisibilityChanged event
        /// </summary>
        void RaiseGeometryVisibilityChanged();

        /// <summary>
        /// Raises the LabelVisibilityChanged event
        /// </summary>
        void RaiseLabelVisibilityChanged();
    }
}
