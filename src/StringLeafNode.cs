/*
 * Holds a string argument as an ArgumentValue of kind String. It is a leaf: it resolves to itself
 * and returns its Text whatever type is asked for. When compared with a wrapper node, it hands the
 * comparison to that DeferredNode with the roles reversed.
 */
using System;

namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {
        partial class StringLeafNode : ArgumentValue
        {
            #region Serializeable State
            public String Text;
            #endregion

            public StringLeafNode(String text) : base(ValueKind.String)
            {
                Text = text;
            }
            /// <summary>
            /// The cast throws InvalidCastException if source is any other ArgumentValue, so
            /// callers must pair nodes of the same kind; CopyFrom relies on the same rule.
            /// </summary>
            internal override void Assign(ArgumentValue source)
            {
                Text = ((StringLeafNode)source).Text;
            }

            internal override void CopyFrom(ArgumentValue source)
            {
                Assign(source);
            }


            /// <summary>
            /// Text "ab" shows as *ab*, while a null Text shows the name of ArgumentError.Null, so
            /// a null string and the text "Null" still print differently.
            /// </summary>
            public override String ToString()
            {
                if (Text == null)
                {
                    return ArgumentError.Null.ToString();
                }
                else
                {
                    return '*'.ToString() + Text + '*'.ToString();
                }
            }

            /// <summary>
            /// An empty string counts as a value; only null does not.
            /// </summary>
            internal override bool HasValue()
            {
                return Text != null;
            }

            /// <summary>
            /// The type argument is ignored, so Matches and IsCompatibleWith can pass null for it.
            /// </summary>
            internal override Object ReadValue(Type type)
            {
                return Text;
            }

            internal override bool Matches(ArgumentValue other)
            {
                if (other.IsWrapper())
                {
                    // The wrapper does the comparison from its side, so a deferred value is
                    // resolved before it is checked against this leaf.
                    return ((DeferredNode)other).Matches(this);
                }

                String mine = this.Text;
                Object theirs = other.ReadValue(null);

                return (Object)mine == theirs;
            }

            internal override bool IsCompatibleWith(ArgumentValue other)
            {
                if (!other.IsWrapper())
                {
                    return (object)Text != other.ReadValue(null);
                }
                return ((DeferredNode)other).IsCompatibleWith(this);
            }
            /// <summary>
            /// A leaf has nothing deferred behind it, so resolving yields the same instance.
            /// </summary>
            internal override ArgumentValue Resolve()
            {
                return this;
            }
        } //class StringLeafNode
    }
}
