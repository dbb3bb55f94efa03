namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// What an ArgumentValue holds; the kind tests of ArgumentValue read it.
        /// </summary>
        internal enum ValueKind
        {
            Int32,
            Int64,
            NativeInt,
            NativeUInt,
            Double,
            Object,
            String,
            Reference
        }
    }
}
