namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation
{
    /// <summary>
    /// Represents the type of safety function
    /// </summary>
    internal enum SafetyFunctionType
    {
        /// <summary>
        /// None is zero, so an unset or default value means None.
        /// </summary>
        None = 0,
        STZ,
        STS,
        SAR,
        SAS,
        SST,
        MTZ,
        MAR,
        MST,
        ToolChange
    }
}
