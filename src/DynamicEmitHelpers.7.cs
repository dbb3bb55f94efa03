using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {

        internal abstract partial class ArgumentValue
        {
            /// <summary>
            /// Builds the evaluation entry for a parameter of the declared type from a runtime
            /// value. The declared type picks the storage kind, and the value's own class picks the
            /// conversion. A pairing not listed throws InvalidCastException. A by-ref type gets its
            /// converted value wrapped in a by-ref node.
            /// </summary>
            internal static ArgumentValue Create(Type type, Object value)
            {
                TypeClass e = ClassifyType(type);

                // A null value keeps class Null. Only a Boolean target accepts it as a value
                // (false). Object, ValueType and Void targets wrap the null.
                TypeClass t = TypeClass.Null;
                if (value != null)
                {
                    t = ClassifyType(value.GetType());
                }

                ArgumentValue g_ = null;
                switch (e)
                {
                    // A declared type that classifies as Null can hold no value, so it is rejected
                    // before the value is looked at.
                    case TypeClass.Null:
                        throw new System.InvalidCastException();
                    case TypeClass.Char16:
                        switch (t)
                        {
                            case TypeClass.Char16:
                                g_ = new Int32Value((Int32)((Char)value), ElementKind.Char16);
                                break;
                            case TypeClass.Uint8:
                                g_ = new Int32Value((Int32)((byte)value), ElementKind.Char16);
                                break;
                            case TypeClass.Int8:
                                g_ = new Int32Value((Int32)((SByte)value), ElementKind.Char16);
                                break;
                            case TypeClass.Uint16:
                                g_ = new Int32Value((Int32)((UInt16)value), ElementKind.Char16);
                                break;
                            case TypeClass.Int16:
                                g_ = new Int32Value((Int32)((Int16)value), ElementKind.Char16);
                                break;
                            // The UInt32-to-Int32 cast wraps unless checked arithmetic is on, so
                            // 0xFFFFFFFF is stored as -1.
                            case TypeClass.Uint32:
                                g_ = new Int32Value((Int32)((UInt32)value), ElementKind.Char16);
                                break;
                            case TypeClass.Int32:
                                g_ = new Int32Value((Int32)value, ElementKind.Char16);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.String:
                        // The "as" cast does not throw. A value that is not a string is stored as
                        // a null string.
                        g_ = new StringLeafNode(value as string);
                        break;
                    case TypeClass.Uint8:
                        switch (t)
                        {
                            case TypeClass.Uint8:
                                g_ = new Int32Value((Int32)((byte)value), ElementKind.Uint8);
                                break;
                            case TypeClass.Char16:
                                // The byte cast keeps the low 8 bits, so char 0x141 is stored as
                                // 0x41.
                                g_ = new Int32Value((Int32)(byte)((Char)value), ElementKind.Uint8);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1, ElementKind.Uint8);
                                }
                                else
                                {
                                    g_ = new Int32Value(0, ElementKind.Uint8);
                                }
                                break;
                            case TypeClass.Int8:
                                // Reinterprets the bits, so -1 is stored as 255.
                                g_ = new Int32Value((Int32)(byte)((SByte)value), ElementKind.Uint8);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Int8:
                        switch (t)
                        {
                            case TypeClass.Int8:
                                g_ = new Int32Value((Int32)((SByte)value), ElementKind.Int8);
                                break;
                            case TypeClass.Char16:
                                // Keeps the low 8 bits as signed, so char 0xFF is stored as -1.
                                g_ = new Int32Value((Int32)(SByte)((Char)value), ElementKind.Int8);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1, ElementKind.Int8);
                                }
                                else
                                {
                                    g_ = new Int32Value(0, ElementKind.Int8);
                                }
                                break;
                            case TypeClass.Uint8:
                                // Reinterprets the bits, so 200 is stored as -56.
                                g_ = new Int32Value((Int32)(SByte)((byte)value), ElementKind.Int8);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    // Wider integer targets accept only their own class, Char16 and Boolean. For
                    // example, a byte passed for a UInt16 parameter throws.
                    case TypeClass.Uint16:
                        switch (t)
                        {
                            case TypeClass.Uint16:
                                g_ = new Int32Value((Int32)((UInt16)value), ElementKind.Uint16);
                                break;
                            case TypeClass.Char16:
                                g_ = new Int32Value((Int32)(UInt16)((Char)value), ElementKind.Uint16);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1, ElementKind.Uint16);
                                }
                                else
                                {
                                    g_ = new Int32Value(0, ElementKind.Uint16);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Int16:
                        switch (t)
                        {
                            case TypeClass.Int16:
                                g_ = new Int32Value((Int32)((Int16)value), ElementKind.Int16);
                                break;
                            case TypeClass.Char16:
                                // Char 0xFFFF is stored as -1.
                                g_ = new Int32Value((Int32)(Int16)((Char)value), ElementKind.Int16);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1, ElementKind.Int16);
                                }
                                else
                                {
                                    g_ = new Int32Value(0, ElementKind.Int16);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Uint32:
                        switch (t)
                        {
                            case TypeClass.Uint32:
                                g_ = new Int32Value((UInt32)value, ElementKind.Uint32);
                                break;
                            case TypeClass.Char16:
                                g_ = new Int32Value((UInt32)((Char)value), ElementKind.Uint32);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1u, ElementKind.Uint32);
                                }
                                else
                                {
                                    g_ = new Int32Value(0u, ElementKind.Uint32);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Int32:
                        switch (t)
                        {
                            case TypeClass.Int32:
                                g_ = new Int32Value((Int32)value, ElementKind.Int32);
                                break;
                            case TypeClass.Char16:
                                g_ = new Int32Value((Int32)((Char)value), ElementKind.Int32);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int32Value(1, ElementKind.Int32);
                                }
                                else
                                {
                                    g_ = new Int32Value(0, ElementKind.Int32);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Uint64:
                        switch (t)
                        {
                            case TypeClass.Uint64:
                                g_ = new Int64Value((UInt64)value, ElementKind.Uint64);
                                break;
                            case TypeClass.Char16:
                                g_ = new Int64Value((UInt64)((Char)value), ElementKind.Uint64);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int64Value(1ul, ElementKind.Uint64);
                                }
                                else
                                {
                                    g_ = new Int64Value(0ul, ElementKind.Uint64);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Int64:
                        switch (t)
                        {
                            case TypeClass.Int64:
                                g_ = new Int64Value((Int64)value, ElementKind.Int64);
                                break;
                            case TypeClass.Char16:
                                g_ = new Int64Value((Int64)((Char)value), ElementKind.Int64);
                                break;
                            case TypeClass.Boolean:
                                if ((bool)value)
                                {
                                    g_ = new Int64Value(1L, ElementKind.Int64);
                                }
                                else
                                {
                                    g_ = new Int64Value(0L, ElementKind.Int64);
                                }
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Boolean:
                        switch (t)
                        {
                            case TypeClass.Boolean:
                                // Unlike the integer targets, a Boolean target tests for nonzero
                                // rather than truncating. UInt64 256 becomes true, although its
                                // low byte is 0.
                                g_ = new Int32Value((bool)value);
                                break;
                            case TypeClass.Null:
                                g_ = new Int32Value(false);
                                break;
                            case TypeClass.Uint8:
                                g_ = new Int32Value(((byte)value) != 0);
                                break;
                            case TypeClass.Int8:
                                g_ = new Int32Value(((SByte)value) != 0);
                                break;
                            case TypeClass.Uint16:
                                g_ = new Int32Value(((UInt16)value) != 0);
                                break;
                            case TypeClass.Int16:
                                g_ = new Int32Value(((Int16)value) != 0);
                                break;
                            case TypeClass.Uint32:
                                g_ = new Int32Value(((UInt32)value) != 0);
                                break;
                            case TypeClass.Int32:
                                g_ = new Int32Value(((Int32)value) != 0);
                                break;
                            case TypeClass.Uint64:
                                g_ = new Int32Value(((UInt64)value) != 0);
                                break;
                            case TypeClass.Int64:
                                g_ = new Int32Value(((Int64)value) != 0);
                                break;
                            case TypeClass.Float:
                            case TypeClass.Double:
                            case TypeClass.Intptr:
                            case TypeClass.Uintptr:
                            case TypeClass.String:
                            case TypeClass.Char16:
                            case TypeClass.ValueType:
                                throw new System.InvalidCastException();
                            default:
                                // Classes not listed, such as Object, become true for any non-null
                                // reference.
                                g_ = new Int32Value(value != null);
                                break;
                        }
                        break;
                    case TypeClass.Intptr:
                        if (t == TypeClass.Intptr)
                        {
                            g_ = new NativeIntNode((IntPtr)value);
                        }
                        else
                        {
                            throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Uintptr:
                        if (t == TypeClass.Uintptr)
                        {
                            g_ = new NativeIntNode((UIntPtr)value);
                        }
                        else
                        {
                            throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Float:
                        // Floating and native-int targets take only a value of exactly the same
                        // class. A double passed for a float parameter throws.
                        if (t == TypeClass.Float)
                        {
                            // The float is widened to double, so 0.1f reads back as about
                            // 0.100000001490116, not 0.1.
                            g_ = new DoubleArgument((float)value);
                        }
                        else
                        {
                            throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Double:
                        if (t == TypeClass.Double)
                        {
                            g_ = new DoubleArgument((Double)value);
                        }
                        else
                        {
                            throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.Object:
                        // A reference keeps a boxed char or enum as the object itself, so a type
                        // test still sees the enum.
                        g_ = new ObjectArgument(value);
                        break;
                    case TypeClass.ValueType:
                    case TypeClass.Void:
                        g_ = WrapObject(value);
                        break;

                } // switch (e)


                // Wrapping comes last, so the by-ref node holds the already converted value
                // together with the element type.
                if (type.IsByRef)
                {
                    g_ = new BoxedReceiver(g_, type.GetElementType());
                }

                return g_;
            }

            /// <summary>
            /// An enum becomes a constant of its underlying integer type. Null, non-enum objects,
            /// and enums whose conversion yields no constant stay as a plain object entry.
            /// </summary>
            private static ArgumentValue WrapObject(Object obj)
            {
                if (obj != null)
                {
                    Type et = obj.GetType();
                    if (et.IsEnum)
                    {
                        Type t = Enum.GetUnderlyingType(et);
                        // Converting to the underlying type first lets Create take the integer
                        // path instead of looping back here through the ValueType case.
                        Object v = Convert.ChangeType(obj, t);
                        ArgumentValue enc = Create(t, v);
                        ConstantNode intEnc = AsPrimitive(enc);
                        if (intEnc != null)
                        {
                            return intEnc;
                        }
                    }
                }

                return new ObjectArgument(obj);
            }
            /// <summary>
            /// Returns the node itself if it is a constant. Only a wrapper is resolved to reach
            /// one. Anything else yields null.
            /// </summary>
            private static ConstantNode AsPrimitive(ArgumentValue node)
            {
                ConstantNode intEnc = node as ConstantNode;
                if (intEnc == null && node.IsWrapper())
                {
                    intEnc = node.Resolve() as ConstantNode;
                }
                return intEnc;
            }
        }

        /// <summary>
        /// Holds either a raw object or another ArgumentValue. When InnerType is set, it overrides
        /// the type asked for on reads of a nested entry.
        /// </summary>
        class ObjectArgument : ArgumentValue
        {
            #region Serializeable State
            public Object Inner;
            public Type InnerType;


            /// <summary>
            /// Gives serialization a null-holding entry.
            /// </summary>
            public ObjectArgument() : this(null)
            {
            }
            #endregion

            internal override void Assign(ArgumentValue source)
            {
                if (source is ObjectArgument)
                {
                    // Shares the same referenced object and forced type rather than copying the
                    // object.
                    this.Inner = ((ObjectArgument)source).Inner;
                    this.InnerType = ((ObjectArgument)source).InnerType;
                }
                else
                {
                    // Stores the resolved node itself, not its raw value, so later reads go
                    // through the nested path. InnerType is left as it was.
                    this.Inner = source.Resolve();
                }
            }
            internal override void CopyFrom(ArgumentValue source)
            {
                Assign(source);
            }

            public ObjectArgument(Object inner) : base(ValueKind.Object)
            {
                this.Inner = inner;
                this.InnerType = null;
            }

            public ObjectArgument(Object inner, Type innerType) : base(ValueKind.Object)
            {
                this.Inner = inner;
                this.InnerType = innerType;
            }

            public override String ToString()
            {
                if (this.Inner != null)
                {
                    return this.Inner.ToString();
                }
                else
                {
                    // A null entry prints the Null error name, not an empty string.
                    return ArgumentError.Null.ToString();
                }
            }

            internal override Object ReadValue(Type type)
            {
                if (this.Inner == null)
                {
                    return null;
                }

                // The by-ref marker is dropped so that the handle checks below compare against the
                // element type.
                if (type != null && type.IsByRef)
                {
                    type = type.GetElementType();
                }

                if (!(this.Inner is ArgumentValue))
                {
                    //This a special case for us. We want to marshal between
                    //RuntimeFieldHandle/FieldInfo and between RuntimeTypeHandle/Type
                    //and between RuntimeMethodHandle/MethodBase to properly support
                    //reflection.   We want to expose the RuntimeXXXHandle as strongly
                    //typed objects and we want the ability to recover the MethodInfo
                    //or FieldInfo from the Handle types.

                    Object oo = this.Inner;

                    // A handle is only produced when one is asked for and the stored object is the
                    // matching reflection object. Every other mismatch returns the object
                    // unchanged.
                    if (oo != null && type != null && oo.GetType() != type)
                    {
                        if (type == typeof(RuntimeFieldHandle) && oo is FieldInfo)
                        {
                            oo = ((FieldInfo)oo).FieldHandle;
                        }
                        else if (type == typeof(RuntimeTypeHandle) && oo is Type)
                        {
                            oo = ((Type)oo).TypeHandle;
                        }
                        else if (type == typeof(RuntimeMethodHandle) && oo is MethodBase)
                        {
                            oo = ((MethodBase)oo).MethodHandle;
                        }
                    }

                    return oo;
                }

                // A forced type wins over the requested one, and handle mapping is skipped on this
                // path.
                if (this.InnerType != null)
                {
                    //We've got a forced type.
                    return ((ArgumentValue)this.Inner).ReadValue(this.InnerType);
                }


                Object o = ((ArgumentValue)this.Inner).ReadValue(type);

                if (o != null && type != null && o.GetType() != type)
                {
                    if (type == typeof(RuntimeFieldHandle) && o is FieldInfo)
                    {
                        o = ((FieldInfo)o).FieldHandle;
                    }
                    else if (type == typeof(RuntimeTypeHandle) && o is Type)
                    {
                        o = ((Type)o).TypeHandle;
                    }
                    else if (type == typeof(RuntimeMethodHandle) && o is MethodBase)
                    {
                        o = ((MethodBase)o).MethodHandle;
                    }
                }

                return o;

            }

            internal override bool Matches(ArgumentValue other)
            {
                // The comparison is handed to the wrapper so that both sides are unwrapped the
                // same way. This relies on every wrapper being a DeferredNode.
                if (other.IsWrapper())
                {
                    return ((DeferredNode)other).Matches(this);
                }

                Object mine = this.ReadValue(null);
                Object theirs = other.ReadValue(null);

                // This is a reference comparison on objects. Two separate boxes of the same number
                // compare unequal unless they are the same box.
                return mine == theirs;
            }

            internal override bool IsCompatibleWith(ArgumentValue other)
            {
                if (other.IsWrapper())
                {
                    return ((DeferredNode)other).IsCompatibleWith(this);
                }

                Object mine = this.ReadValue(null);
                Object theirs = other.ReadValue(null);

                return mine != theirs;
            }

            /// <summary>
            /// Follows nested entries down to the innermost one that holds a raw object or is not
            /// an ObjectArgument.
            /// </summary>
            internal override ArgumentValue Resolve()
            {
                ArgumentValue v = this.Inner as ArgumentValue;
                if (v == null)
                {
                    return this;
                }
                else
                {
                    return v.Resolve();
                }
            }

            internal override bool HasValue()
            {
                if (this.Inner == null)
                {
                    return false;
                }

                // A nested entry counts as having a value only if reading it yields non-null. Any
                // non-null raw object counts.
                ArgumentValue v = this.Inner as ArgumentValue;

                if (v != null)
                {
                    if (v.ReadValue(null) != null)
                    {
                        return true;
                    }

                    return false;
                }

                return true;
            }

        } //class ObjectArgument



        partial class StringLeafNode : ArgumentValue
        {
            #region Serializeable State
            public String Text;
            #endregion

            /// <summary>
            /// A null text is allowed and means "no value".
            /// </summary>
            public StringLeafNode(String text) : base(ValueKind.String)
            {
                Text = text;
            }
            internal override void Assign(ArgumentValue source)
            {
                // The cast throws InvalidCastException when the source is not a string entry.
                Text = ((StringLeafNode)source).Text;
            }

            internal override void CopyFrom(ArgumentValue source)
            {
                Assign(source);
            }


            public override String ToString()
            {
                if (Text == null)
                {
                    return ArgumentError.Null.ToString();
                }
                else
                {
                    // Marks the text with asterisks, so "ab" prints as *ab* and stays distinct
                    // from a printed null.
                    return '*'.ToString() + Text + '*'.ToString();
                }
            }

            internal override bool HasValue()
            {
                return Text != null;
            }

            internal override Object ReadValue(Type type)
            {
                // The requested type is ignored. The stored text, possibly null, is always
                // returned.
                return Text;
            }

            internal override bool Matches(ArgumentValue other)
            {
                if (other.IsWrapper())
                {
                    return ((DeferredNode)other).Matches(this);
                }

                String mine = this.Text;
                Object theirs = other.ReadValue(null);

                // Casting to Object makes this a reference comparison. Equal text in two different
                // string instances compares unequal.
                return (Object)mine == theirs;
            }

        } //class StringLeafNode
    }
}
