/*
 * Lists three argument failures: null, invalid conversion, unsupported conversion.
 */
namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        internal enum ArgumentError
        {
            Null,
            InvalidConversion,
            UnsupportedConversion
        }
    }
}
