namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// The class of a type as ArgumentValue.Create converts between them.
        /// </summary>
        internal enum TypeClass
        {
            Null,
            Boolean,
            Char16,
            Int8,
            Uint8,
            Int16,
            Uint16,
            Int32,
            Uint32,
            Int64,
            Uint64,
            Float,
            Double,
            Intptr,
            Uintptr,
            String,
            Object,
            ValueType,
            Void
        }
    }
}
