/*
 * A key made of a method and an ordered list of writebacks, each a field and an offset. Equals
 * compares the method by reference and then each writeback's Field and Offset position by
 * position. GetHashCode mixes the same values, so equal sets hash alike. FindByOffset and
 * ContainsOffset scan the list in order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Licensing;

namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {
        class ByRefArgumentSet
        {
            List<ByRefWriteback> clauses;
            MethodBase method;
            public ByRefArgumentSet(MethodBase method, List<ByRefWriteback> writebacks)
            {
                App.Licensing.TrialGuard.CheckTrialExpiry();
                // This constructor keeps the caller's list, so later edits to that list change
                // this set's equality and hash. The array constructor below copies the writebacks
                // instead.
                clauses = writebacks;
                this.method = method;
            }
            public ByRefArgumentSet(MethodBase method, ByRefWriteback[] writebacks)
            {
                App.Licensing.TrialGuard.CheckTrialExpiry();
                clauses = new List<ByRefWriteback>();
                clauses.AddRange(writebacks);
                this.method = method;
            }
            public override bool Equals(Object obj)
            {
                ByRefArgumentSet other = obj as ByRefArgumentSet;
                if (other == null)
                {
                    return false;
                }
                if (method != other.method)
                {
                    return false;
                }
                if (clauses.Count != other.clauses.Count)
                {
                    return false;
                }
                // Order matters: the same writebacks in a different order make the sets unequal.
                for (int index = 0; index < clauses.Count; index++)
                {
                    if (clauses[index].Field != other.clauses[index].Field)
                    {
                        return false;
                    }
                    if (clauses[index].Offset != other.clauses[index].Offset)
                    {
                        return false;
                    }
                }
                return true;
            }
            public override int GetHashCode()
            {
                int hash = method.GetHashCode();
                foreach (ByRefWriteback writeback in clauses)
                {
                    int value = writeback.Field.GetHashCode() + writeback.Offset;
                    // For example, a method hash of 5 with one writeback whose field hash is 10
                    // and offset is 2 gives a value of 12 and a hash of (5 ^ 12) + 12 = 9 + 12 =
                    // 21.
                    hash = (hash ^ value) + value;
                }
                return hash;
            }
            /// <summary>
            /// Returns the first writeback with this offset, or null when none has it. Later
            /// duplicates are never returned.
            /// </summary>
            public ByRefWriteback FindByOffset(int offset)
            {
                foreach (ByRefWriteback writeback in clauses)
                {
                    if (writeback.Offset == offset)
                    {
                        return writeback;
                    }
                }
                return null;
            }
            public bool ContainsOffset(int offset)
            {
                foreach (ByRefWriteback writeback in clauses)
                {
                    if (writeback.Offset == offset)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
