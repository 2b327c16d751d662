/*
 * Declares the COM HTML document interface with a single member, execCommand, which runs a command
 * on a document.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeIdentifier]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [ComImport]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        /// <summary>
        /// The call goes through the COM dispatch id given; showUI defaults to false, and value may
        /// be omitted.
        /// </summary>
        [DispId(1065)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool execCommand([MarshalAs(UnmanagedType.BStr), In] string cmdID, [Optional, DefaultParameterValue(false), In] bool showUI, [Optional, MarshalAs(UnmanagedType.Struct), In] object value);
    }
}
