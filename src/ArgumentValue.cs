using System;
using App.Licensing;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// A value on the evaluation stack, in an argument or in a local. Kind says which node
        /// holds it; the kind tests read it.
        /// </summary>
        internal abstract partial class ArgumentValue
        {
            internal ValueKind Kind;

            protected ArgumentValue()
            {
                TrialGuard.CheckTrialExpiry();
            }

            protected ArgumentValue(ValueKind kind)
            {
                TrialGuard.CheckTrialExpiry();
                Kind = kind;
            }

            /// <summary>
            /// By-ref types take their element type's class, so Create converts the value before
            /// it wraps it. Enums and other structs are ValueType; null is Null.
            /// </summary>
            internal static TypeClass ClassifyType(Type type)
            {
                if (type == null)
                {
                    return TypeClass.Null;
                }
                if (type.IsByRef)
                {
                    type = type.GetElementType();
                }
                if (type == typeof(void)) return TypeClass.Void;
                if (type == typeof(bool)) return TypeClass.Boolean;
                if (type == typeof(char)) return TypeClass.Char16;
                if (type == typeof(sbyte)) return TypeClass.Int8;
                if (type == typeof(byte)) return TypeClass.Uint8;
                if (type == typeof(short)) return TypeClass.Int16;
                if (type == typeof(ushort)) return TypeClass.Uint16;
                if (type == typeof(int)) return TypeClass.Int32;
                if (type == typeof(uint)) return TypeClass.Uint32;
                if (type == typeof(long)) return TypeClass.Int64;
                if (type == typeof(ulong)) return TypeClass.Uint64;
                if (type == typeof(float)) return TypeClass.Float;
                if (type == typeof(double)) return TypeClass.Double;
                if (type == typeof(IntPtr) || type.IsPointer) return TypeClass.Intptr;
                if (type == typeof(UIntPtr)) return TypeClass.Uintptr;
                if (type == typeof(string)) return TypeClass.String;
                if (type.IsValueType) return TypeClass.ValueType;
                return TypeClass.Object;
            }

            internal abstract ArgumentValue Resolve();

            internal abstract object ReadValue(Type type);

            /// <summary>
            /// Stores a value through this node; a value node takes the other's value in place.
            /// </summary>
            internal virtual void Assign(ArgumentValue value)
            {
                CopyFrom(value);
            }

            internal abstract void CopyFrom(ArgumentValue value);

            /// <summary>
            /// ceq; IsCompatibleWith is its negation (bne.un).
            /// </summary>
            internal abstract bool Matches(ArgumentValue value);

            internal abstract bool IsCompatibleWith(ArgumentValue value);

            /// <summary>
            /// True for brtrue: non-zero, or a non-null reference.
            /// </summary>
            internal abstract bool HasValue();

            internal virtual bool IsComposite()
            {
                return false;
            }

            internal virtual bool IsIndirect()
            {
                return false;
            }

            internal virtual bool IsWrapper()
            {
                return false;
            }

            /// <summary>
            /// An Int32Value.
            /// </summary>
            internal bool IsConstant()
            {
                return Kind == ValueKind.Int32;
            }

            /// <summary>
            /// An Int64Value.
            /// </summary>
            internal bool IsParameter()
            {
                return Kind == ValueKind.Int64;
            }

            /// <summary>
            /// A NativeIntNode.
            /// </summary>
            internal bool IsReference()
            {
                return Kind == ValueKind.NativeInt || Kind == ValueKind.NativeUInt;
            }

            /// <summary>
            /// An operand read through its 32-bit view: an Int32Value or a NativeIntNode.
            /// </summary>
            internal bool IsInt32OrNativeInt()
            {
                return IsConstant() || IsReference();
            }

            /// <summary>
            /// A DoubleArgument.
            /// </summary>
            internal bool IsDouble()
            {
                return Kind == ValueKind.Double;
            }

            /// <summary>
            /// An ObjectArgument.
            /// </summary>
            internal bool IsObject()
            {
                return Kind == ValueKind.Object;
            }
        }
    }
}
