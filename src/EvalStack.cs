/*
 * A last-in, first-out stack of ArgumentValue items kept in a List whose last element is the top.
 * The constructor calls TrialGuard.CheckTrialExpiry before it creates the list, so every other
 * method can rely on items being set.
 */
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
            /// <summary>
            /// On an empty stack the index Count - 1 is -1, so the list indexer throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public ArgumentValue Peek()
            {
                return items[items.Count - 1];
            }
            /// <summary>
            /// Reads through Peek before removing, so an empty stack throws from Peek; otherwise
            /// the top item is removed and returned.
            /// </summary>
            public ArgumentValue Pop()
            {
                ArgumentValue result = Peek();
                if (items.Count > 0)
                {
                    items.RemoveAt(items.Count - 1);
                }
                return result;
            }
            public EvalStack()
            {
                TrialGuard.CheckTrialExpiry();
                items = new List<ArgumentValue>();
            }
        }
    }
}
