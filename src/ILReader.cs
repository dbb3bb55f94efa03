/*
 * Decodes a method's IL bytes into the interpreter's form in two passes. The first pass walks the
 * bytes and looks each opcode up in a table built from System.Reflection.Emit.OpCodes. It reads
 * the operand by its declared operand type, resolving tokens through the method's module and
 * generic arguments, and normalizes the opcode to the interpreter's OpCode kind. The second pass
 * rewrites branch and switch targets from byte offsets to instruction indices. Exception clauses
 * get the same mapping, and parameters and locals are described with their element kinds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Licensing;
using Emit = System.Reflection.Emit;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// Reads a method's body into a CachedCall: one ExecutionFrame an instruction, with branch
        /// targets and exception regions as instruction indices.
        /// </summary>
        internal class ILReader
        {
            /// <summary>
            /// Keyed by OpCode.Value: one-byte opcodes are 0 to 255, and two-byte ones come out
            /// negative because values from 0xFE00 up do not fit a short; Read builds its lookup
            /// key with the same cast.
            /// </summary>
            static readonly Dictionary<short, Emit.OpCode> Codes = new Dictionary<short, Emit.OpCode>();

            static ILReader()
            {
                // Every public static field of OpCodes is an OpCode, so the table covers the whole
                // instruction set.
                foreach (FieldInfo field in typeof(Emit.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    Emit.OpCode code = (Emit.OpCode)field.GetValue(null);
                    Codes[code.Value] = code;
                }
            }

            public ILReader()
            {
                TrialGuard.CheckTrialExpiry();
            }

            internal CachedCall Read(MethodBase method)
            {
                // Abstract, extern and runtime-implemented methods have no body to interpret.
                MethodBody body = method.GetMethodBody();
                if (body == null)
                {
                    throw new NotSupportedException(method + " has no IL body.");
                }
                byte[] il = body.GetILAsByteArray();
                Module module = method.Module;
                // The generic arguments of the declaring type and of the method give the body's
                // tokens their context, so a member of a generic type resolves against the actual
                // type arguments.
                Type[] typeArguments = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
                Type[] methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;

                CachedCall call = new CachedCall();
                call.Method = method;
                call.Instructions = new List<ExecutionFrame>();
                List<int> offsets = new List<int>();
                // Maps each instruction's byte offset to its index in Instructions, for the second
                // pass and for the exception regions.
                Dictionary<int, int> indexOf = new Dictionary<int, int>();
                int position = 0;
                while (position < il.Length)
                {
                    indexOf[position] = offsets.Count;
                    offsets.Add(position);
                    // A 0xFE byte prefixes a two-byte opcode; for ceq, FE 01, the key becomes
                    // (short)0xFE01.
                    short value = il[position++];
                    if (value == 0xFE)
                    {
                        value = (short)(0xFE00 | il[position++]);
                    }
                    // A byte that is not a known opcode throws KeyNotFoundException here.
                    Emit.OpCode code = Codes[value];
                    ExecutionFrame frame = new ExecutionFrame();
                    // Dots become underscores so the name can match the OpCode enum; prefixes such
                    // as unaligned. and tail. end in an underscore, which ReadKind trims.
                    string name = code.Name.Replace('.', '_');
                    object operand = null;
                    switch (code.OperandType)
                    {
                        case Emit.OperandType.InlineNone:
                            break;
                        case Emit.OperandType.ShortInlineI:
                            // The unaligned. prefix carries an unsigned alignment byte. Every
                            // other one-byte immediate, such as that of ldc.i4.s, is
                            // sign-extended, so 0xFF reads as -1.
                            operand = name == "unaligned_" ? il[position] : (int)(sbyte)il[position];
                            position += 1;
                            break;
                        case Emit.OperandType.ShortInlineVar:
                            operand = (int)il[position];
                            position += 1;
                            break;
                        case Emit.OperandType.InlineVar:
                            operand = (int)BitConverter.ToUInt16(il, position);
                            position += 2;
                            break;
                        case Emit.OperandType.ShortInlineBrTarget:
                            // Branch targets are relative to the end of the instruction. Example:
                            // br.s at offset 10 with displacement -5 has position 11 here, so the
                            // target is 11 + 1 - 5 = 7.
                            operand = position + 1 + (sbyte)il[position];
                            position += 1;
                            break;
                        case Emit.OperandType.InlineBrTarget:
                            // Same rule with a four-byte displacement measured from the end of the
                            // operand.
                            operand = position + 4 + BitConverter.ToInt32(il, position);
                            position += 4;
                            break;
                        case Emit.OperandType.InlineI:
                        // A calli signature token stays a raw integer and is not resolved.
                        case Emit.OperandType.InlineSig:
                            operand = BitConverter.ToInt32(il, position);
                            position += 4;
                            break;
                        case Emit.OperandType.InlineI8:
                            operand = BitConverter.ToInt64(il, position);
                            position += 8;
                            break;
                        case Emit.OperandType.ShortInlineR:
                            operand = BitConverter.ToSingle(il, position);
                            position += 4;
                            break;
                        case Emit.OperandType.InlineR:
                            operand = BitConverter.ToDouble(il, position);
                            position += 8;
                            break;
                        case Emit.OperandType.InlineString:
                            operand = module.ResolveString(BitConverter.ToInt32(il, position));
                            position += 4;
                            break;
                        case Emit.OperandType.InlineSwitch:
                            // The count is followed by that many four-byte displacements, each
                            // measured from the end of the whole table. Example: a switch at
                            // offset 0 with count 2 ends at 1 + 4 + 8 = 13, so a displacement of 5
                            // targets offset 18.
                            int count = BitConverter.ToInt32(il, position);
                            position += 4;
                            int end = position + 4 * count;
                            int[] targets = new int[count];
                            for (int i = 0; i < count; i++)
                            {
                                targets[i] = end + BitConverter.ToInt32(il, position + 4 * i);
                            }
                            operand = targets;
                            position = end;
                            break;
                        default:
                            // Method, field, type and token operands are resolved to reflection
                            // objects, so frames carry MemberInfo values rather than tokens.
                            operand = module.ResolveMember(BitConverter.ToInt32(il, position), typeArguments, methodArguments);
                            position += 4;
                            break;
                    }
                    // ReadKind may replace the operand, for example giving ldarg.2 the operand 2.
                    frame.Kind = ReadKind(name, ref operand);
                    frame.Operand = operand;
                    call.Instructions.Add(frame);
                }
                // The end of the body maps to one past the last instruction, so a region that ends
                // at the last byte still has an index.
                indexOf[il.Length] = offsets.Count;

                // Second pass: every target offset must be the start of an instruction, or the
                // lookup throws KeyNotFoundException.
                foreach (ExecutionFrame frame in call.Instructions)
                {
                    if (frame.Operand is int[])
                    {
                        // The switch array is converted in place, so the frame keeps the same
                        // array object.
                        int[] targets = (int[])frame.Operand;
                        for (int i = 0; i < targets.Length; i++)
                        {
                            targets[i] = indexOf[targets[i]];
                        }
                    }
                    else if (IsBranch(frame.Kind))
                    {
                        // Only kinds that IsBranch accepts hold a byte offset here; other int
                        // operands, such as ldc.i4 values or local numbers, are left alone.
                        frame.Operand = indexOf[(int)frame.Operand];
                    }
                }

                call.Parameters = ReadParameters(method);
                call.Locals = new List<LocalDescriptor>();
                // Locals are described in reflection order; each one's Index is the slot the
                // interpreter fills.
                foreach (LocalVariableInfo variable in body.LocalVariables)
                {
                    LocalDescriptor local = new LocalDescriptor();
                    local.Index = variable.LocalIndex;
                    local.IsPinned = variable.IsPinned;
                    local.LocalType = variable.LocalType;
                    local.Flags = KindOf(variable.LocalType);
                    call.Locals.Add(local);
                }
                call.Regions = new List<ExceptionHandlerInfo>();
                foreach (ExceptionHandlingClause clause in body.ExceptionHandlingClauses)
                {
                    ExceptionHandlerInfo region = new ExceptionHandlerInfo();
                    region.TryStart = indexOf[clause.TryOffset];
                    // The end offset is the first instruction after the range, so subtracting one
                    // gives the inclusive last index: a try over offsets 0 to 9, whose next
                    // instruction at offset 10 has index 4, ends at index 3.
                    region.TryEnd = indexOf[clause.TryOffset + clause.TryLength] - 1;
                    region.Clause = new HandlerTarget();
                    // Kind keeps the clause flags as a byte beside the enum value.
                    region.Clause.Kind = (byte)clause.Flags;
                    region.Clause.Flags = clause.Flags;
                    region.Clause.HandlerStart = indexOf[clause.HandlerOffset];
                    region.Clause.HandlerEnd = indexOf[clause.HandlerOffset + clause.HandlerLength] - 1;
                    // Reflection gives CatchType only for catch clauses and FilterOffset only for
                    // filter clauses, and throws when either is read for another kind.
                    if (clause.Flags == ExceptionHandlingClauseOptions.Clause)
                    {
                        region.Clause.CatchType = clause.CatchType;
                    }
                    if (clause.Flags == ExceptionHandlingClauseOptions.Filter)
                    {
                        region.Clause.FilterStart = indexOf[clause.FilterOffset];
                    }
                    call.Regions.Add(region);
                }
                return call;
            }

            /// <summary>
            /// The short and constant forms become their long form: ldarg.1 is Ldarg with 1,
            /// ldc.i4.m1 is Ldc_I4 with -1, br.s is Br.
            /// </summary>
            static OpCode ReadKind(string name, ref object operand)
            {
                // Trailing underscores from prefix names go first: tail_ becomes tail, which is
                // renamed tailcall below.
                name = name.TrimEnd('_');
                // Short forms drop _s, so ldloc_s becomes ldloc and ldc_i4_s becomes ldc_i4, and
                // the suffix parsing below never sees an s.
                if (name.EndsWith("_s"))
                {
                    name = name.Substring(0, name.Length - 2);
                }
                int last = name.LastIndexOf('_');
                // Only these four families carry their operand in the name. ldloca_s has already
                // been cut to ldloca, which does not start with ldloc_, so it keeps its inline
                // operand.
                if (last > 0 && (name.StartsWith("ldarg_") || name.StartsWith("ldloc_") || name.StartsWith("stloc_") || name.StartsWith("ldc_i4_")))
                {
                    string suffix = name.Substring(last + 1);
                    // int.Parse reads the digit suffix, and m1 stands for minus one.
                    operand = suffix == "m1" ? -1 : int.Parse(suffix);
                    name = name.Substring(0, last);
                }
                if (name == "endfault")
                {
                    name = "endfinally";
                }
                if (name == "tail")
                {
                    name = "tailcall";
                }
                // The match ignores case, so conv_ovf_i1_un matches Conv_Ovf_I1_Un; a name with no
                // matching member makes Enum.Parse throw ArgumentException.
                return (OpCode)Enum.Parse(typeof(OpCode), name, true);
            }

            static bool IsBranch(OpCode kind)
            {
                // A range test over the OpCode enum's order from Br to Blt_Un, plus Leave; Switch
                // is told apart by its int[] operand instead.
                return kind >= OpCode.Br && kind <= OpCode.Blt_Un || kind == OpCode.Leave;
            }

            /// <summary>
            /// One descriptor an IL argument, the instance first; State is Pointer for an argument
            /// passed by reference, and for the instance of a struct.
            /// </summary>
            static ParameterDescriptor[] ReadParameters(MethodBase method)
            {
                Type[] types = ArgumentTypes(method);
                ParameterDescriptor[] parameters = new ParameterDescriptor[types.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = new ParameterDescriptor();
                    parameters[i].Position = i;
                    parameters[i].State = KindOf(types[i]);
                }
                return parameters;
            }

            /// <summary>
            /// The type of each IL argument: the instance first (by reference for a struct).
            /// </summary>
            internal static Type[] ArgumentTypes(MethodBase method)
            {
                List<Type> types = new List<Type>();
                if (!method.IsStatic)
                {
                    // In IL the instance of a struct is a managed pointer, so it is typed by
                    // reference. KindOf then maps it to Pointer, and Invoke writes the struct back
                    // to the caller afterwards.
                    types.Add(method.DeclaringType.IsValueType ? method.DeclaringType.MakeByRefType() : method.DeclaringType);
                }
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    types.Add(parameter.ParameterType);
                }
                return types.ToArray();
            }

            internal static ElementKind KindOf(Type type)
            {
                // By-ref and pointer types are tested first, so ref int is Pointer, not Int32.
                if (type.IsByRef || type.IsPointer) return ElementKind.Pointer;
                // An enum is classed by its underlying type, so a DayOfWeek local is Int32.
                if (type.IsEnum) type = Enum.GetUnderlyingType(type);
                if (type == typeof(bool)) return ElementKind.Boolean;
                if (type == typeof(char)) return ElementKind.Char;
                if (type == typeof(sbyte)) return ElementKind.SByte;
                if (type == typeof(byte)) return ElementKind.Byte;
                if (type == typeof(short)) return ElementKind.Int16;
                if (type == typeof(ushort)) return ElementKind.UInt16;
                if (type == typeof(int)) return ElementKind.Int32;
                if (type == typeof(uint)) return ElementKind.UInt32;
                if (type == typeof(long)) return ElementKind.Int64;
                if (type == typeof(ulong)) return ElementKind.UInt64;
                if (type == typeof(IntPtr)) return ElementKind.NativeInt;
                if (type == typeof(UIntPtr)) return ElementKind.NativeUInt;
                if (type == typeof(float)) return ElementKind.Single;
                if (type == typeof(double)) return ElementKind.Double;
                // Strings, classes and every struct that is neither primitive nor enum fall
                // through to Object.
                return ElementKind.Object;
            }
        }
    }
}
