/*
 * Declares a memberless COM interface, matched by its GUID for type equivalence.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [TypeIdentifier]
    [Guid("A8DDF2DF-55A9-40A8-BA3B-DA47DB90AD5C")]
    public interface ControlMenu
    {
    }
}
