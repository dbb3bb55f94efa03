/*
 * Turns a declared parameter type and a runtime value into an ArgumentValue node. Create
 * classifies both the declared type and the value's runtime type with ClassifyType, then a nested
 * switch picks which value classes each declared class accepts. It converts the value to the
 * node's storage width and tags it with an ElementKind, and for most declared classes any pairing
 * it does not list throws InvalidCastException. Declared value types go through WrapObject, which
 * turns a boxed enum into its underlying integer by calling Create again and unwrapping the result
 * with AsPrimitive. For a by-ref type, the finished node is wrapped last in BoxedReceiver.
 */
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
            /// Returns the node for one argument. The outer switch is on the declared class and the
            /// inner one is on the value's class. Each unboxing cast below matches the boxed type
            /// exactly, so the inner case label must agree with what ClassifyType reports for that
            /// runtime type.
            /// </summary>
            internal static ArgumentValue Create(Type type, Object value)
            {
                // The declared type decides the node kind and its ElementKind. The value's own
                // type only decides how the value is converted, or whether it is refused.
                TypeClass e = ClassifyType(type);

                // A null value keeps the class Null. Most declared classes do not list Null, so a
                // null reaches their default branch and throws. Boolean, String, Object and the
                // value-type cases take it instead.
                TypeClass t = TypeClass.Null;
                if (value != null)
                {
                    t = ClassifyType(value.GetType());
                }

                // Stays null only if the declared class matches none of the outer cases. That null
                // is then returned, or wrapped when the type is by-ref.
                ArgumentValue g_ = null;
                switch (e)
                {
                    // A declared type classified as Null cannot carry any value, so it fails
                    // before the value is looked at.
                    case TypeClass.Null:
                        throw new System.InvalidCastException();
                    // A char parameter takes a char or any integer up to 32 bits, each widened to
                    // Int32 and tagged Char16. Booleans, 64-bit integers, floating point and null
                    // fall to the default and throw.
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
                            case TypeClass.Uint32:
                                g_ = new Int32Value((Int32)((UInt32)value), ElementKind.Char16);
                                break;
                            case TypeClass.Int32:
                                // The boxed value is already an int, so it is unboxed straight to
                                // Int32 with no intermediate cast.
                                g_ = new Int32Value((Int32)value, ElementKind.Char16);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    case TypeClass.String:
                        // The as-cast does not check the value's class. A null value, or one that
                        // is not a string, gives StringLeafNode a null.
                        g_ = new StringLeafNode(value as string);
                        break;
                    // A byte parameter takes a byte, a char, a bool or an sbyte. Wider integers
                    // throw.
                    case TypeClass.Uint8:
                        switch (t)
                        {
                            case TypeClass.Uint8:
                                g_ = new Int32Value((Int32)((byte)value), ElementKind.Uint8);
                                break;
                            case TypeClass.Char16:
                                // In an unchecked context, narrowing the char keeps its low 8
                                // bits. For example, char 321 (0x141) becomes 65 (0x41) before it
                                // is widened back to Int32.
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
                                // The sbyte is reinterpreted as a byte first. For example, -1
                                // becomes 255, so the stored Int32 is 255 and not -1.
                                g_ = new Int32Value((Int32)(byte)((SByte)value), ElementKind.Uint8);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    // An sbyte parameter takes an sbyte, a char, a bool or a byte, each narrowed
                    // to 8 signed bits before it is widened to Int32.
                    case TypeClass.Int8:
                        switch (t)
                        {
                            case TypeClass.Int8:
                                g_ = new Int32Value((Int32)((SByte)value), ElementKind.Int8);
                                break;
                            case TypeClass.Char16:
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
                                // A byte above 127 wraps negative through the sbyte cast. For
                                // example, 200 becomes -56.
                                g_ = new Int32Value((Int32)(SByte)((byte)value), ElementKind.Int8);
                                break;
                            default:
                                throw new System.InvalidCastException();
                        }
                        break;
                    // A ushort parameter accepts only its own type, a char or a bool. The two
                    // 16-bit unsigned forms share a width, so a char's numeric value passes
                    // through unchanged.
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
                    // A short parameter accepts a short, a char or a bool. A char above 32767
                    // turns negative through the Int16 cast. For example, 0xFFFF becomes -1.
                    case TypeClass.Int16:
                        switch (t)
                        {
                            case TypeClass.Int16:
                                g_ = new Int32Value((Int32)((Int16)value), ElementKind.Int16);
                                break;
                            case TypeClass.Char16:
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
                    // A uint parameter still builds an Int32Value, but it hands over UInt32
                    // values, 1u and 0u included, so the overload taking UInt32 is the one chosen.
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
                    // An int parameter accepts an int, a char or a bool. A uint or any narrower
                    // integer is not listed and throws.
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
                    // The 64-bit classes use Int64Value. Each one accepts its own type, a char or
                    // a bool, and true and false become 1 and 0 of the matching width.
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
                    // A bool parameter is the only case that maps null to false. It turns every
                    // integer class into a test against zero, so a uint of 5 gives true and 0
                    // gives false.
                    case TypeClass.Boolean:
                        switch (t)
                        {
                            case TypeClass.Boolean:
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
                            // Floating point, native ints, strings, chars and other value types
                            // are refused outright rather than tested for zero.
                            case TypeClass.Float:
                            case TypeClass.Double:
                            case TypeClass.Intptr:
                            case TypeClass.Uintptr:
                            case TypeClass.String:
                            case TypeClass.Char16:
                            case TypeClass.ValueType:
                                throw new System.InvalidCastException();
                            // Classes not listed above, such as Object, reach this branch and
                            // become true exactly when the value is non-null.
                            default:
                                g_ = new Int32Value(value != null);
                                break;
                        }
                        break;
                    // Native-size integers and floating point need an exact match of class. A null
                    // value therefore throws here, because its class is Null.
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
                        if (t == TypeClass.Float)
                        {
                            // The float is unboxed as float. Which DoubleArgument constructor
                            // receives it depends on the overloads that exist.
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
                    // Value types and Void are passed to WrapObject. There an enum becomes its
                    // underlying integer, and anything else, null included, is kept as an object.
                    case TypeClass.ValueType:
                    case TypeClass.Void:
                        g_ = WrapObject(value);
                        break;

                } // switch (e)


                // The inner node is built first from the plain value and only then wrapped.
                // BoxedReceiver therefore receives both that node and the referenced element type,
                // not the by-ref type itself.
                if (type.IsByRef)
                {
                    g_ = new BoxedReceiver(g_, type.GetElementType());
                }

                return g_;
            }

            /// <summary>
            /// Tries to express a boxed enum as a primitive node. If the value is null, is not an
            /// enum, or its conversion yields no ConstantNode, the value is kept as an
            /// ObjectArgument.
            /// </summary>
            private static ArgumentValue WrapObject(Object obj)
            {
                if (obj != null)
                {
                    Type et = obj.GetType();
                    if (et.IsEnum)
                    {
                        Type t = Enum.GetUnderlyingType(et);
                        // Convert.ChangeType turns the enum into a boxed value of its underlying
                        // integral type. For example, an Int32-based enum member with value 3
                        // becomes the boxed int 3.
                        Object v = Convert.ChangeType(obj, t);
                        // The recursive call can come back to WrapObject only with a plain
                        // integer, never an enum, so the recursion ends after one level.
                        ArgumentValue enc = Create(t, v);
                        // The Create result may be a wrapper rather than a constant, so
                        // AsPrimitive is used to look through it.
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
            /// Returns the node itself when it is a ConstantNode. Otherwise, if it reports
            /// IsWrapper, it returns whatever Resolve yields, provided that is a ConstantNode.
            /// </summary>
            private static ConstantNode AsPrimitive(ArgumentValue node)
            {
                ConstantNode intEnc = node as ConstantNode;
                // Resolve is consulted only for wrappers. A node that is neither a constant nor a
                // wrapper gives null, which makes WrapObject fall back to an ObjectArgument.
                if (intEnc == null && node.IsWrapper())
                {
                    intEnc = node.Resolve() as ConstantNode;
                }
                return intEnc;
            }
        }
    }
}
