/*
 * Declares a memberless COM interface, matched by its GUID for type equivalence.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [TypeIdentifier]
    [Guid("C73A5CBE-5B78-40B7-9811-50533C45B7BA")]
    public interface IOMErrInfo
    {
    }
}
