/*
 * Declares a memberless COM interface, matched by its GUID for type equivalence.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [TypeIdentifier]
    [Guid("0A099347-4276-401D-B0D5-FEAB5F29F848")]
    public interface IDocProfiles
    {
    }
}
