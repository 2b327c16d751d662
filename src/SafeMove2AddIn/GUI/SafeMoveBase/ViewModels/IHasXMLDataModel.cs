namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Gets the data model used to produce an XML file for this viewmodel
    /// </summary>
    internal interface IHasXMLDataModel<TDataModel>
    {
        /// <summary>
        /// Returns the data model used to produce an XML file for this viewmodel
        /// </summary>
        /// <returns></returns>
        TDataModel GetXMLDataModel();
    }
}
