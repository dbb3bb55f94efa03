using DynamicIL;
using App.Licensing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

using System.CodeDom.Compiler;
using System.CodeDom;
using System.Reflection.Emit;


namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        private partial class StringLeafNode : ArgumentValue
        {
            internal override bool IsCompatibleWith(ArgumentValue other)
            {
                if (!other.IsWrapper())
                {
                    // A wrapper operand is handed its own check with this leaf as the argument, so
                    // the wrapper side decides the result.
                    return (object)Text != other.ReadValue(null);
                }
                return ((DeferredNode)other).IsCompatibleWith(this);
            }
            internal override ArgumentValue Resolve()
            {
                return this;
            }
        }
        internal class EvalStack
        {
            private List<ArgumentValue> items;
            [SpecialName]
            public int Size()
            {
                return items.Count;
            }
            public void Clear()
            {
                items.Clear();
            }
            public void Push(ArgumentValue value)
            {
                items.Add(value);
            }
            public ArgumentValue Peek()
            {
                // On an empty stack the index is -1 and List throws ArgumentOutOfRangeException.
                return items[items.Count - 1];
            }
            public ArgumentValue Pop()
            {
                // Peek runs first, so Pop on an empty stack throws the same way.
                ArgumentValue result = Peek();
                if (items.Count > 0)
                {
                    items.RemoveAt(items.Count - 1);
                }
                return result;
            }
            public EvalStack()
            {
                // The trial check runs before the list is allocated, on every new stack.
                TrialGuard.CheckTrialExpiry();
                items = new List<ArgumentValue>();
            }
        }
        [Serializable]
        private sealed class ComparerCache<T>
        {
            public static readonly ComparerCache<T> Default;
            public static Comparison<ExceptionHandlerInfo> SortComparison;
            /// <summary>
            /// Creating Default also runs the instance constructor, so the first use of this type
            /// runs the trial check twice.
            /// </summary>
            static ComparerCache()
            {
                TrialGuard.CheckTrialExpiry();
                Default = new ComparerCache<T>();
            }
            public ComparerCache()
            {
                TrialGuard.CheckTrialExpiry();
            }
            internal int CompareByKey(ExceptionHandlerInfo x, ExceptionHandlerInfo y)
            {
                // Orders handlers by ascending key, so it fits the
                // Comparison<ExceptionHandlerInfo> shape held in SortComparison.
                return x.Clause.Flags.CompareTo(y.Clause.Flags);
            }
        }
        private delegate object InvokeDelegate(object target, object[] paramters);
        private delegate void InitBlockAction(IntPtr address, byte value, int count);
        private delegate object BoxingDelegate(object target);
        /// <summary>
        /// All fields share offset 0. On little-endian hardware, IntValue = -1 reads as ByteValue
        /// 255, SByteValue -1 and UShortValue 65535.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct RawIntegerBits
        {
            [FieldOffset(0)]
            public byte ByteValue;
            [FieldOffset(0)]
            public sbyte SByteValue;
            [FieldOffset(0)]
            public ushort UShortValue;
            [FieldOffset(0)]
            public short ShortValue;
            [FieldOffset(0)]
            public uint UIntValue;
            [FieldOffset(0)]
            public int IntValue;
        }
        /// <summary>
        /// Writing a narrow field leaves the higher bytes as they were, so a wider read also
        /// returns bits from earlier writes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct PrimitiveUnion
        {
            [FieldOffset(0)]
            public byte ByteValue;
            [FieldOffset(0)]
            public sbyte SByteValue;
            [FieldOffset(0)]
            public ushort UShortValue;
            [FieldOffset(0)]
            public short ShortValue;
            [FieldOffset(0)]
            public uint UIntValue;
            [FieldOffset(0)]
            public int IntValue;
            [FieldOffset(0)]
            public ulong ULongValue;
            [FieldOffset(0)]
            public long LongValue;
        }
        private delegate void CopyBlockAction(IntPtr source, IntPtr target, uint count);
    }
}
