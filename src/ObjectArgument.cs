/*
 * Wraps any object, possibly another ArgumentValue, as a value of kind Object, with an optional
 * InnerType that forces how a nested value is read. ReadValue, Resolve and HasValue look through a
 * nested ArgumentValue to what it holds, while plain objects are returned as they are. When a
 * runtime handle type is requested, FieldInfo, Type and MethodBase results are swapped for their
 * handles.
 */
using System;
using System.Reflection;

namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {
        class ObjectArgument : ArgumentValue
        {
            #region Serializeable State
            /// <summary>
            /// Either a plain object or a nested ArgumentValue; null stands for a null reference.
            /// </summary>
            public Object Inner;
            /// <summary>
            /// When set, a nested ArgumentValue is read at this type instead of the type the caller
            /// asks for.
            /// </summary>
            public Type InnerType;


            public ObjectArgument() : this(null)
            {
            }
            #endregion

            /// <summary>
            /// From another ObjectArgument both fields are taken over. From any other value, the
            /// resolved value becomes Inner and InnerType keeps its current setting.
            /// </summary>
            internal override void Assign(ArgumentValue source)
            {
                if (source is ObjectArgument)
                {
                    this.Inner = ((ObjectArgument)source).Inner;
                    this.InnerType = ((ObjectArgument)source).InnerType;
                }
                else
                {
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

            /// <summary>
            /// A null Inner prints the name of ArgumentError.Null.
            /// </summary>
            public override String ToString()
            {
                if (this.Inner != null)
                {
                    return this.Inner.ToString();
                }
                else
                {
                    return ArgumentError.Null.ToString();
                }
            }

            internal override Object ReadValue(Type type)
            {
                if (this.Inner == null)
                {
                    return null;
                }

                // By-ref targets are matched against their element type, so a FieldInfo read as
                // RuntimeFieldHandle& still becomes a handle.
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

                    // Only a result whose type differs from the requested one is converted. For
                    // example, a FieldInfo requested as RuntimeFieldHandle yields its FieldHandle,
                    // and any other mismatch returns the object unchanged.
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

                // The forced read returns directly, so its result skips the handle conversion
                // further down.
                if (this.InnerType != null)
                {
                    //We've got a forced type.
                    return ((ArgumentValue)this.Inner).ReadValue(this.InnerType);
                }


                // Without a forced type the nested value is read at the caller's type, then gets
                // the same handle conversion as plain objects.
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

            /// <summary>
            /// Both sides are read with no target type and compared with object ==, which is a
            /// reference comparison.
            /// </summary>
            internal override bool Matches(ArgumentValue other)
            {
                if (other.IsWrapper())
                {
                    return ((DeferredNode)other).Matches(this);
                }

                Object mine = this.ReadValue(null);
                Object theirs = other.ReadValue(null);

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
            /// Follows nested ArgumentValues down to the innermost one's own Resolve. A plain or
            /// null Inner makes this object the result.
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

            /// <summary>
            /// A nested value counts only if reading it with no target type gives non-null; any
            /// other non-null Inner counts.
            /// </summary>
            internal override bool HasValue()
            {
                if (this.Inner == null)
                {
                    return false;
                }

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
    }
}
