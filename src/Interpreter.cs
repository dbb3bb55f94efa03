/*
 * Interprets a method one instruction at a time over evaluation-stack values. Invoke decodes the
 * body with ILReader, wraps each argument in an ArgumentValue, runs the interpreter and converts
 * the return value back. ExecuteInstruction carries out one instruction using position, operand
 * and the stack. Calls out of the body run natively, through reflection or through compiled
 * delegates cached per method. References to locals, fields, array elements and native addresses
 * are themselves stack values that ReadThrough and StoreThrough read and write. All state lives in
 * one Interpreter per call, except the delegate cache, which is static and guarded by MethodLock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using App.Licensing;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// Runs a method through the interpreter: arguments[0] is the instance of an instance
        /// method. By-ref arguments are written back into arguments; an exception the method does
        /// not handle leaves as itself. A null passed by reference for a struct (an out argument)
        /// starts as its default.
        /// </summary>
        internal static object Invoke(MethodBase method, object[] arguments)
        {
            // The body is decoded afresh on every call; nothing here caches it.
            CachedCall body = new ILReader().Read(method);
            Type[] types = ILReader.ArgumentTypes(method);
            ArgumentValue[] nodes = new ArgumentValue[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                object argument = arguments[i];
                // Example: an out int passed as null starts as a boxed 0, while an out string
                // stays null.
                if (argument == null && types[i].IsByRef && types[i].GetElementType().IsValueType)
                {
                    argument = Activator.CreateInstance(types[i].GetElementType());
                }
                // Each argument becomes a node of its IL type, in the order ArgumentTypes gives,
                // the instance first.
                nodes[i] = ArgumentValue.Create(types[i], argument);
            }
            Interpreter interpreter = new Interpreter(body, nodes);
            try
            {
                // The finally below copies by-ref arguments back even when an exception leaves the
                // method.
                interpreter.ResumeExecution();
                Type returnType = method is MethodInfo ? ((MethodInfo)method).ReturnType : typeof(void);
                // A constructor counts as void, and a non-void method that never stored
                // ReturnValue also gives null.
                if (returnType == typeof(void) || interpreter.ReturnValue == null)
                {
                    return null;
                }
                return interpreter.ReturnValue.ReadValue(returnType);
            }
            finally
            {
                for (int i = 0; i < types.Length; i++)
                {
                    // Only by-ref slots are copied back, a struct instance included. They are read
                    // from the interpreter's own Arguments, since starg may have replaced the node
                    // there.
                    if (body.Parameters[i].State == ElementKind.Pointer && types[i].IsByRef)
                    {
                        arguments[i] = interpreter.Arguments[i].ReadValue(types[i]);
                    }
                }
                // Release runs on success and on failure alike.
                interpreter.Release();
            }
        }

        internal partial class Interpreter
        {
            /// <summary>
            /// Set by the constrained. prefix and taken by the next Call, which clears it.
            /// </summary>
            Type constrainedType;
            /// <summary>
            /// The exception each catch or filter handler took, for a rethrow inside it: a
            /// handler's own try/catch changes PendingException before the rethrow.
            /// </summary>
            Dictionary<ExceptionHandlerInfo, Exception> caughtExceptions = new Dictionary<ExceptionHandlerInfo, Exception>();

            /// <summary>
            /// The delegate cache and its lock are shared by every interpreter on every thread.
            /// </summary>
            static Interpreter()
            {
                TrialGuard.CheckTrialExpiry();
                MethodLock = new object();
                DelegateByMethod = new Dictionary<MethodBase, InvokeDelegate>();
            }

            public Interpreter(CachedCall body, ArgumentValue[] arguments)
            {
                TrialGuard.CheckTrialExpiry();
                Body = body;
                Arguments = arguments;
                // The array is sized by the count and filled by each local's Index, so an index at
                // or past Count would throw IndexOutOfRangeException.
                Locals = new ArgumentValue[body.Locals.Count];
                foreach (LocalDescriptor local in body.Locals)
                {
                    Locals[local.Index] = ZeroValue(local.LocalType);
                }
                Stack = new EvalStack();
            }

            /// <summary>
            /// A local's value before it is first stored: zero, null or the default struct. A
            /// by-ref local holds nothing.
            /// </summary>
            static ArgumentValue ZeroValue(Type type)
            {
                // A by-ref local gets null; Ldloc turns that into a null object if the local is
                // read before any store.
                if (type.IsByRef)
                {
                    return null;
                }
                if (type.IsPointer)
                {
                    return new NativeIntNode();
                }
                // Example: an int local starts as Create(int, 0), a struct as its default instance
                // and a string as null.
                return ArgumentValue.Create(type, type.IsValueType ? Activator.CreateInstance(type) : null);
            }

            ArgumentValue Pop()
            {
                return Stack.Pop();
            }

            void Push(ArgumentValue value)
            {
                Stack.Push(value);
            }

            static ConstantNode Number(ArgumentValue value)
            {
                // Every arithmetic, conversion and ordered comparison goes through this, so a
                // value that does not resolve to a number fails at the instruction that uses it.
                ConstantNode number = value.Resolve() as ConstantNode;
                if (number == null)
                {
                    throw new InvalidStackStateException();
                }
                return number;
            }

            /// <summary>
            /// A load through a reference gives a copy, so a later store through the same reference
            /// does not change the loaded value.
            /// </summary>
            static ArgumentValue Copy(ArgumentValue value)
            {
                value = value.Resolve();
                if (value is ConstantNode)
                {
                    return ((ConstantNode)value).Clone();
                }
                if (value is ObjectArgument)
                {
                    // Object and string nodes are wrapped anew so the node is separate; the object
                    // or string inside is the same one.
                    return new ObjectArgument(((ObjectArgument)value).Inner, ((ObjectArgument)value).InnerType);
                }
                if (value is StringLeafNode)
                {
                    return new StringLeafNode(((StringLeafNode)value).Text);
                }
                // Other kinds are returned as they are and stay shared with the place they came
                // from.
                return value;
            }

            static int Index(ArgumentValue value)
            {
                // Widened to 64 bits first, then narrowed with overflow checking: an index of 2^31
                // throws OverflowException, while negative values pass through for the caller to
                // reject.
                return checked((int)Number(value).ToInt64().Data.LongValue);
            }

            static Array ArrayOf(ArgumentValue value)
            {
                // A value that is not an array throws InvalidCastException, and null throws
                // NullReferenceException.
                Array array = (Array)value.ReadValue(null);
                if (array == null)
                {
                    throw new NullReferenceException();
                }
                return array;
            }

            /// <summary>
            /// An enum type takes a value of its underlying type as the enum.
            /// </summary>
            static ArgumentValue Load(Type type, object value)
            {
                // Example: an int 2 loaded for DayOfWeek becomes the enum value DayOfWeek.Tuesday,
                // so the node's value has the enum type.
                if (value != null && type.IsEnum && value.GetType() != type)
                {
                    value = Enum.ToObject(type, value);
                }
                // Reflection returns pointer values boxed as System.Reflection.Pointer, which this
                // turns into a native int; null gives IntPtr.Zero.
                if (type.IsPointer)
                {
                    return new NativeIntNode(PointerToIntPtr(value));
                }
                return ArgumentValue.Create(type, value);
            }

            static unsafe IntPtr PointerToIntPtr(object pointer)
            {
                return pointer == null ? IntPtr.Zero : (IntPtr)Pointer.Unbox(pointer);
            }

            /// <summary>
            /// Reflection on Mono takes an IntPtr for a pointer parameter or field.
            /// </summary>
            internal static object ReadArgument(ArgumentValue value, Type type)
            {
                if (type.IsPointer)
                {
                    return value.ReadValue(typeof(IntPtr));
                }
                // A by-ref parameter given a native address gets the value read from that address;
                // anything else is converted by ReadValue to the parameter type.
                if (type.IsByRef && value.IsReference())
                {
                    return ReadThrough(value, type.GetElementType());
                }
                return value.ReadValue(type);
            }

            /// <summary>
            /// The value of the given type behind a managed pointer or a native address (a struct
            /// read as ldobj does, a bool or char at its own width), or an object reference itself.
            /// </summary>
            static object ReadThrough(ArgumentValue value, Type type)
            {
                if (value.IsReference())
                {
                    // IsReference marks a native address, which Number resolves to its
                    // NativeIntNode.
                    IntPtr address = ((NativeIntNode)Number(value)).ToIntPtr();
                    // bool and char are read at their managed widths of one and two bytes, where
                    // PtrToStructure would apply the marshaler's own widths to them.
                    if (type == typeof(bool))
                    {
                        return Marshal.ReadByte(address) != 0;
                    }
                    if (type == typeof(char))
                    {
                        return (char)Marshal.ReadInt16(address);
                    }
                    // Any other type, structs included, is read in the marshaler's layout.
                    return Marshal.PtrToStructure(address, type);
                }
                // A deferred reference reads the typed value it refers to; any other node gives
                // its own value, so an object reference passes through as the object.
                return value.ReadValue(value is DeferredNode ? type : null);
            }

            /// <summary>
            /// Stores through a managed reference, or at a native address as the type of the place:
            /// a struct as stobj does.
            /// </summary>
            static void StoreThrough(ArgumentValue target, ArgumentValue value, Type type)
            {
                // Locals, arguments, fields and array elements are written by the reference
                // itself.
                if (target is DeferredNode)
                {
                    target.Assign(value);
                    return;
                }
                object stored = value.ReadValue(type);
                // A non-primitive struct is copied to the address by the marshaler without freeing
                // the old contents first; primitives and references go through WriteValue on the
                // native int.
                if (stored is ValueType && !stored.GetType().IsPrimitive)
                {
                    Marshal.StructureToPtr(stored, ((NativeIntNode)Number(target)).ToIntPtr(), false);
                    return;
                }
                Number(target).WriteValue(new ObjectArgument(stored));
            }

            static unsafe ArgumentValue ReadAt(IntPtr address, OpCode kind)
            {
                // Small signed values are sign-extended into an Int32Value and unsigned ones
                // zero-extended, each tagged with its original element kind.
                switch (kind)
                {
                    case OpCode.Ldind_I1:
                        return new Int32Value((int)*(sbyte*)address, ElementKind.SByte);
                    case OpCode.Ldind_U1:
                        return new Int32Value((uint)*(byte*)address, ElementKind.Byte);
                    case OpCode.Ldind_I2:
                        return new Int32Value((int)*(short*)address, ElementKind.Int16);
                    case OpCode.Ldind_U2:
                        return new Int32Value((uint)*(ushort*)address, ElementKind.UInt16);
                    case OpCode.Ldind_I4:
                        return new Int32Value(*(int*)address);
                    case OpCode.Ldind_U4:
                        return new Int32Value(*(uint*)address);
                    case OpCode.Ldind_I8:
                        return new Int64Value(*(long*)address);
                    case OpCode.Ldind_I:
                        return new NativeIntNode(*(IntPtr*)address);
                    case OpCode.Ldind_R4:
                        return new DoubleArgument(*(float*)address);
                    case OpCode.Ldind_R8:
                        return new DoubleArgument(*(double*)address);
                    // ldind.ref has no case here, so an object reference can be loaded only
                    // through a deferred reference.
                    default:
                        throw new NotSupportedException(kind + " from a native address");
                }
            }

            static Type StoredType(OpCode kind)
            {
                // Stind_Ref and any other kind store as object, which leaves the width to the
                // value.
                switch (kind)
                {
                    case OpCode.Stind_I1: return typeof(sbyte);
                    case OpCode.Stind_I2: return typeof(short);
                    case OpCode.Stind_I4: return typeof(int);
                    case OpCode.Stind_I8: return typeof(long);
                    case OpCode.Stind_R4: return typeof(float);
                    case OpCode.Stind_R8: return typeof(double);
                    case OpCode.Stind_I: return typeof(IntPtr);
                    default: return typeof(object);
                }
            }

            void Branch(bool taken)
            {
                // Example: a branch to instruction 12 sets position to 11, the same one-lower
                // convention that switch uses.
                if (taken)
                {
                    position = (int)operand - 1;
                }
            }

            /// <summary>
            /// The method a virtual or interface method runs as on an object of the given type.
            /// </summary>
            static MethodInfo ResolveVirtual(MethodInfo method, Type type)
            {
                // Interface methods are mapped through the runtime type's interface map; a type
                // that does not implement the interface makes GetInterfaceMap throw.
                if (method.DeclaringType.IsInterface)
                {
                    InterfaceMapping map = type.GetInterfaceMap(method.DeclaringType);
                    return map.TargetMethods[Array.IndexOf(map.InterfaceMethods, method)];
                }
                // Class methods are matched by base definition while walking up from the runtime
                // type, so the most derived override wins; a method declared new has its own base
                // definition and is skipped.
                MethodInfo definition = method.GetBaseDefinition();
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.GetBaseDefinition() == definition)
                        {
                            return candidate;
                        }
                    }
                }
                // If no override is found, the method itself runs.
                return method;
            }

            /// <summary>
            /// Runs a called method natively through reflection. A struct instance behind a
            /// reference is called on a copy that is stored back, a boxed one on the box itself, and
            /// a struct's constructor stores the new value; by-ref arguments are written back into
            /// the slot they point at.
            /// </summary>
            void Call(MethodBase method, bool create, bool exact)
            {
                ParameterInfo[] parameters = method.GetParameters();
                ArgumentValue[] nodes = new ArgumentValue[parameters.Length];
                object[] arguments = new object[parameters.Length];
                // Arguments are popped last first, since the last one was pushed last, and each is
                // converted to its parameter type before the receiver is popped.
                for (int i = parameters.Length - 1; i >= 0; i--)
                {
                    nodes[i] = Pop();
                    arguments[i] = ReadArgument(nodes[i], parameters[i].ParameterType);
                }
                Type constrained = constrainedType;
                // Cleared before use, so the prefix never reaches a later call, even when this one
                // throws.
                constrainedType = null;
                if (constrained != null && constrained.IsValueType && method is MethodInfo)
                {
                    // On a struct, a constrained call to a method the struct itself overrides,
                    // such as ToString, runs the struct's own method. When the struct does not
                    // override it, the declared method is kept and the instance is read as the
                    // constrained type.
                    MethodInfo own = constrained.GetMethod(method.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Array.ConvertAll(parameters, parameter => parameter.ParameterType), null);
                    if (own != null && own.GetBaseDefinition() == ((MethodInfo)method).GetBaseDefinition())
                    {
                        method = own;
                    }
                }
                object result;
                Type resultType;
                if (create)
                {
                    // newobj: the constructor makes the object, which is pushed below as the
                    // result.
                    result = ((ConstructorInfo)method).Invoke(arguments);
                    resultType = method.DeclaringType;
                }
                else if (method.DeclaringType.IsArray && method.Name == "Address")
                {
                    // Address on an array pushes a reference that carries every index instead of
                    // calling the method; the array is popped after its indices.
                    Push(new ArrayElementReference(0, ArrayOf(Pop())) { Indices = Array.ConvertAll(arguments, index => (int)index) });
                    return;
                }
                else if (method is ConstructorInfo && method.DeclaringType.IsValueType)
                {
                    // call .ctor on a struct address: the constructor builds a new value, which
                    // replaces the struct at the address popped from the stack.
                    StoreThrough(Pop(), Load(method.DeclaringType, ((ConstructorInfo)method).Invoke(arguments)), method.DeclaringType);
                    result = null;
                    resultType = typeof(void);
                }
                else
                {
                    ArgumentValue receiver = null;
                    object target = null;
                    if (!method.IsStatic)
                    {
                        receiver = Pop();
                        Type type = constrained ?? method.DeclaringType;
                        // The instance is read as the constrained type when a prefix gave one,
                        // otherwise as the declaring type.
                        target = ReadThrough(receiver, type);
                        // exact stays set only for call on a virtual method of a class, and is
                        // forced on for any Nullable<T> method; other struct methods always go
                        // through reflection.
                        exact = exact && !method.DeclaringType.IsValueType || Nullable.GetUnderlyingType(method.DeclaringType) != null;
                        // A null instance throws, except on the exact path, where a Nullable<T>
                        // method treats it as an empty value.
                        if (target == null && !exact)
                        {
                            throw new NullReferenceException();
                        }
                        if (receiver is DeferredNode)
                        {
                            // GetObjectValue puts a struct read through a reference into its own
                            // box, so the call changes that box and the result is stored back
                            // below.
                            target = RuntimeHelpers.GetObjectValue(target);
                        }
                    }
                    // The exact path uses a compiled non-virtual call; otherwise MethodBase.Invoke
                    // dispatches virtually on the target.
                    result = exact ? Invoker((MethodInfo)method)(target, arguments) : method.Invoke(target, arguments);
                    resultType = method is MethodInfo ? ((MethodInfo)method).ReturnType : typeof(void);
                    // After a call through a reference to a struct, the copy, possibly changed, is
                    // written back: MoveNext on an enumerator struct held in a local advances the
                    // local itself.
                    if ((receiver is DeferredNode || receiver != null && receiver.IsReference()) && target != null && target.GetType().IsValueType)
                    {
                        StoreThrough(receiver, ArgumentValue.Create(target.GetType(), target), target.GetType());
                    }
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    // Reflection leaves by-ref results in the arguments array, and they are copied
                    // to wherever the stack node pointed; a by-ref argument that was a plain value
                    // is written nowhere.
                    if (type.IsByRef && (nodes[i] is DeferredNode || nodes[i].IsReference()))
                    {
                        StoreThrough(nodes[i], Load(type.GetElementType(), arguments[i]), type.GetElementType());
                    }
                }
                if (resultType != typeof(void))
                {
                    // Load turns enum and pointer results into their stack form.
                    Push(Load(resultType, result));
                }
            }

            /// <summary>
            /// Calls the method itself, not an override (call of a virtual method, as base.M() does),
            /// and a method of Nullable on a null box as an empty value. By-ref arguments come back
            /// in the array.
            /// </summary>
            static InvokeDelegate Invoker(MethodInfo method)
            {
                // The compiled delegate is cached per method under MethodLock, so each method is
                // emitted once for the whole process.
                lock (MethodLock)
                {
                    InvokeDelegate invoke;
                    if (DelegateByMethod.TryGetValue(method, out invoke))
                    {
                        return invoke;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    // The dynamic method belongs to this assembly's module and skips visibility
                    // checks, so private and internal members can be called.
                    DynamicMethod dynamic = new DynamicMethod(method.Name, typeof(object), new[] { typeof(object), typeof(object[]) }, typeof(DynamicEmitHelpers).Module, true);
                    ILGenerator il = dynamic.GetILGenerator();
                    LocalBuilder[] locals = new LocalBuilder[parameters.Length];
                    il.Emit(OpCodes.Ldarg_0);
                    // unbox.any casts a class instance and copies a struct out of its box; for
                    // Nullable<T> a null gives an empty value.
                    il.Emit(OpCodes.Unbox_Any, method.DeclaringType);
                    if (method.DeclaringType.IsValueType)
                    {
                        LocalBuilder instance = il.DeclareLocal(method.DeclaringType);
                        il.Emit(OpCodes.Stloc, instance);
                        // A struct method needs its instance as a managed pointer, so the copy is
                        // stored in a local and the local's address is passed.
                        il.Emit(OpCodes.Ldloca, instance);
                    }
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Type type = parameters[i].ParameterType;
                        il.Emit(OpCodes.Ldarg_1);
                        il.Emit(OpCodes.Ldc_I4, i);
                        il.Emit(OpCodes.Ldelem_Ref);
                        // Each argument is cast or unboxed to its parameter type; a by-ref
                        // parameter gets the address of a local that holds the value.
                        il.Emit(OpCodes.Unbox_Any, type.IsByRef ? type.GetElementType() : type);
                        if (type.IsByRef)
                        {
                            locals[i] = il.DeclareLocal(type.GetElementType());
                            il.Emit(OpCodes.Stloc, locals[i]);
                            il.Emit(OpCodes.Ldloca, locals[i]);
                        }
                    }
                    // call rather than callvirt, so an override in the target's class is never
                    // taken.
                    il.Emit(OpCodes.Call, method);
                    if (method.ReturnType == typeof(void))
                    {
                        il.Emit(OpCodes.Ldnull);
                    }
                    else if (method.ReturnType.IsValueType)
                    {
                        il.Emit(OpCodes.Box, method.ReturnType);
                    }
                    // After the call each by-ref local is boxed back into its array slot, so
                    // callers read the results as they would from method.Invoke.
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (locals[i] != null)
                        {
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Ldc_I4, i);
                            il.Emit(OpCodes.Ldloc, locals[i]);
                            if (locals[i].LocalType.IsValueType)
                            {
                                il.Emit(OpCodes.Box, locals[i].LocalType);
                            }
                            il.Emit(OpCodes.Stelem_Ref);
                        }
                    }
                    il.Emit(OpCodes.Ret);
                    invoke = (InvokeDelegate)dynamic.CreateDelegate(typeof(InvokeDelegate));
                    DelegateByMethod[method] = invoke;
                    return invoke;
                }
            }

            void NewDelegate(ConstructorInfo constructor)
            {
                // The method object pushed by ldftn or ldvirtftn is on top and the target lies
                // beneath it; a static method ignores the target.
                MethodInfo method = (MethodInfo)Pop().ReadValue(null);
                object target = Pop().ReadValue(null);
                Push(new ObjectArgument(method.IsStatic
                    ? Delegate.CreateDelegate(constructor.DeclaringType, method)
                    : Delegate.CreateDelegate(constructor.DeclaringType, target, method)));
            }

            /// <summary>
            /// Runs one instruction. The address of a local, argument, field or element stays a
            /// reference through conv.i and conv.u; cgt.un on object references tests for null; a
            /// box is a copy, and unbox.any copies the value out; a struct's field is set on a copy
            /// that is stored back; at a native address stind stores the width it names; cpblk
            /// reads the constant data behind a compiler-generated field; rethrow throws the
            /// exception of the innermost handler that holds it.
            /// </summary>
            internal unsafe void ExecuteInstruction(ExecutionFrame frame)
            {
                ArgumentValue a, b;
                switch (frame.Kind)
                {
                    case OpCode.Nop:
                    case OpCode.Break:
                    case OpCode.Volatile:
                    case OpCode.Unaligned:
                    // Prefixes other than constrained. have no effect here.
                    case OpCode.Tailcall:
                    case OpCode.Readonly:
                        break;
                    case OpCode.Constrained:
                        constrainedType = (Type)operand;
                        break;
                    case OpCode.Ldarg:
                        // Ldarg and Ldloc push the slot's node itself, while Starg and Stloc
                        // replace the node, so a value already on the stack is unaffected by a
                        // later starg or stloc.
                        Push(Arguments[(int)operand]);
                        break;
                    case OpCode.Starg:
                        Arguments[(int)operand] = Pop();
                        break;
                    case OpCode.Ldarga:
                        Push(new LocalReference((int)operand, this));
                        break;
                    case OpCode.Ldloc:
                        // A by-ref local that was never stored reads as null.
                        Push(Locals[(int)operand] ?? new ObjectArgument(null));
                        break;
                    case OpCode.Stloc:
                        Locals[(int)operand] = Pop();
                        break;
                    case OpCode.Ldloca:
                        Push(new ArgumentReference((int)operand, this));
                        break;
                    case OpCode.Ldc_I4:
                        Push(new Int32Value((int)operand));
                        break;
                    case OpCode.Ldc_I8:
                        Push(new Int64Value((long)operand));
                        break;
                    case OpCode.Ldc_R4:
                        Push(new DoubleArgument((float)operand));
                        break;
                    case OpCode.Ldc_R8:
                        Push(new DoubleArgument((double)operand));
                        break;
                    case OpCode.Ldnull:
                        Push(new ObjectArgument(null));
                        break;
                    case OpCode.Ldstr:
                        Push(new StringLeafNode((string)operand));
                        break;
                    case OpCode.Dup:
                        // The same node is pushed twice, not a copy.
                        Push(Stack.Peek());
                        break;
                    case OpCode.Pop:
                        Pop();
                        break;

                    // b is popped first because it was pushed last: for ldc.i4 7, ldc.i4 2, sub
                    // the call is Subtract(2) on the node for 7, giving 5.
                    case OpCode.Add: b = Pop(); Push(Number(Pop()).Add(b)); break;
                    case OpCode.Add_Ovf: b = Pop(); Push(Number(Pop()).AddChecked(b)); break;
                    case OpCode.Add_Ovf_Un: b = Pop(); Push(Number(Pop()).AddCheckedUnsigned(b)); break;
                    case OpCode.Sub: b = Pop(); Push(Number(Pop()).Subtract(b)); break;
                    case OpCode.Sub_Ovf: b = Pop(); Push(Number(Pop()).SubtractChecked(b)); break;
                    case OpCode.Sub_Ovf_Un: b = Pop(); Push(Number(Pop()).SubtractCheckedUnsigned(b)); break;
                    case OpCode.Mul: b = Pop(); Push(Number(Pop()).Multiply(b)); break;
                    case OpCode.Mul_Ovf: b = Pop(); Push(Number(Pop()).MultiplyChecked(b)); break;
                    case OpCode.Mul_Ovf_Un: b = Pop(); Push(Number(Pop()).MultiplyCheckedUnsigned(b)); break;
                    case OpCode.Div: b = Pop(); Push(Number(Pop()).Divide(b)); break;
                    case OpCode.Div_Un: b = Pop(); Push(Number(Pop()).DivideUnsigned(b)); break;
                    case OpCode.Rem: b = Pop(); Push(Number(Pop()).Remainder(b)); break;
                    case OpCode.Rem_Un: b = Pop(); Push(Number(Pop()).RemainderUnsigned(b)); break;
                    case OpCode.And: b = Pop(); Push(Number(Pop()).BitwiseAnd(b)); break;
                    case OpCode.Or: b = Pop(); Push(Number(Pop()).BitwiseOr(b)); break;
                    case OpCode.Xor: b = Pop(); Push(Number(Pop()).BitwiseXor(b)); break;
                    case OpCode.Shl: b = Pop(); Push(Number(Pop()).ShiftLeft(b)); break;
                    case OpCode.Shr: b = Pop(); Push(Number(Pop()).ShiftRight(b)); break;
                    case OpCode.Shr_Un: b = Pop(); Push(Number(Pop()).ShiftRightUnsigned(b)); break;
                    case OpCode.Neg: Push(Number(Pop()).Negate()); break;
                    case OpCode.Not: Push(Number(Pop()).BitwiseNot()); break;

                    case OpCode.Conv_I:
                    case OpCode.Conv_U:
                        a = Pop();
                        Push(a is DeferredNode ? a : frame.Kind == OpCode.Conv_I ? (ArgumentValue)Number(a).ToNativeInt() : Number(a).ToNativeUInt());
                        break;
                    case OpCode.Conv_I1: Push(Number(Pop()).ToSByte()); break;
                    case OpCode.Conv_U1: Push(Number(Pop()).ToByte()); break;
                    case OpCode.Conv_I2: Push(Number(Pop()).ToInt16()); break;
                    case OpCode.Conv_U2: Push(Number(Pop()).ToUInt16()); break;
                    case OpCode.Conv_I4: Push(Number(Pop()).ToInt32()); break;
                    case OpCode.Conv_U4: Push(Number(Pop()).ToUInt32()); break;
                    case OpCode.Conv_I8: Push(Number(Pop()).ToInt64()); break;
                    case OpCode.Conv_U8: Push(Number(Pop()).ToUInt64()); break;
                    case OpCode.Conv_R4: Push(Number(Pop()).ToSingle()); break;
                    case OpCode.Conv_R8: Push(Number(Pop()).ToDouble()); break;
                    case OpCode.Conv_R_Un: Push(Number(Pop()).ToDoubleUnsigned()); break;
                    case OpCode.Conv_Ovf_I1: Push(Number(Pop()).ToSByteChecked()); break;
                    case OpCode.Conv_Ovf_I1_Un: Push(Number(Pop()).ToSByteCheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_I2: Push(Number(Pop()).ToInt16Checked()); break;
                    case OpCode.Conv_Ovf_I2_Un: Push(Number(Pop()).ToInt16CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_I4: Push(Number(Pop()).ToInt32Checked()); break;
                    case OpCode.Conv_Ovf_I4_Un: Push(Number(Pop()).ToInt32CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_I8: Push(Number(Pop()).ToInt64Checked()); break;
                    case OpCode.Conv_Ovf_I8_Un: Push(Number(Pop()).ToInt64CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_U1: Push(Number(Pop()).ToByteChecked()); break;
                    case OpCode.Conv_Ovf_U1_Un: Push(Number(Pop()).ToByteCheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_U2: Push(Number(Pop()).ToUInt16Checked()); break;
                    case OpCode.Conv_Ovf_U2_Un: Push(Number(Pop()).ToUInt16CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_U4: Push(Number(Pop()).ToUInt32Checked()); break;
                    case OpCode.Conv_Ovf_U4_Un: Push(Number(Pop()).ToUInt32CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_U8: Push(Number(Pop()).ToUInt64Checked()); break;
                    case OpCode.Conv_Ovf_U8_Un: Push(Number(Pop()).ToUInt64CheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_I: Push(Number(Pop()).ToNativeIntChecked()); break;
                    case OpCode.Conv_Ovf_U: Push(Number(Pop()).ToNativeUIntChecked()); break;
                    case OpCode.Conv_Ovf_I_Un: Push(Number(Pop()).ToNativeIntCheckedUnsigned()); break;
                    case OpCode.Conv_Ovf_U_Un: Push(Number(Pop()).ToNativeUIntCheckedUnsigned()); break;

                    case OpCode.Ceq:
                        b = Pop();
                        // ceq works on any pair through Matches, numbers and references alike,
                        // while cgt and clt need a number on the left.
                        Push(new Int32Value(Pop().Matches(b)));
                        break;
                    case OpCode.Cgt:
                        b = Pop();
                        Push(new Int32Value(Number(Pop()).IsGreaterThan(b)));
                        break;
                    case OpCode.Cgt_Un:
                        b = Pop();
                        a = Pop();
                        Push(new Int32Value(a.Resolve() is ConstantNode ? Number(a).IsGreaterThanUnsigned(b) : a.IsCompatibleWith(b)));
                        break;
                    case OpCode.Clt:
                        b = Pop();
                        Push(new Int32Value(Number(Pop()).IsLessThan(b)));
                        break;
                    case OpCode.Clt_Un:
                        b = Pop();
                        Push(new Int32Value(Number(Pop()).IsLessThanUnsigned(b)));
                        break;

                    case OpCode.Br:
                        Branch(true);
                        break;
                    case OpCode.Brtrue:
                        // brtrue and brfalse share one test, HasValue, with opposite sense.
                        Branch(Pop().HasValue());
                        break;
                    case OpCode.Brfalse:
                        Branch(!Pop().HasValue());
                        break;
                    case OpCode.Beq: b = Pop(); Branch(Pop().Matches(b)); break;
                    // bne.un uses IsCompatibleWith, which for field references is the negation of
                    // Matches.
                    case OpCode.Bne_Un: b = Pop(); Branch(Pop().IsCompatibleWith(b)); break;
                    case OpCode.Bge: b = Pop(); Branch(Number(Pop()).IsGreaterOrEqual(b)); break;
                    case OpCode.Bge_Un: b = Pop(); Branch(Number(Pop()).IsGreaterOrEqualUnsigned(b)); break;
                    case OpCode.Bgt: b = Pop(); Branch(Number(Pop()).IsGreaterThan(b)); break;
                    case OpCode.Bgt_Un: b = Pop(); Branch(Number(Pop()).IsGreaterThanUnsigned(b)); break;
                    case OpCode.Ble: b = Pop(); Branch(Number(Pop()).IsLessOrEqual(b)); break;
                    case OpCode.Ble_Un: b = Pop(); Branch(Number(Pop()).IsLessOrEqualUnsigned(b)); break;
                    case OpCode.Blt: b = Pop(); Branch(Number(Pop()).IsLessThan(b)); break;
                    case OpCode.Blt_Un: b = Pop(); Branch(Number(Pop()).IsLessThanUnsigned(b)); break;
                    case OpCode.Switch:
                        {
                            int[] targets = (int[])operand;
                            // The index is read as unsigned, so a negative value becomes a huge
                            // index and falls through: -1 reads as 4294967295, past any table.
                            uint index = Number(Pop()).ToInt32().Bits.UIntValue;
                            if (index < targets.Length)
                            {
                                // As in Branch, position is set one below the target index.
                                position = targets[index] - 1;
                            }
                        }
                        break;

                    case OpCode.Call:
                    case OpCode.Callvirt:
                        // Only call on a virtual method asks for a non-virtual dispatch; callvirt,
                        // and call on a non-virtual method, leave exact false.
                        Call((MethodBase)operand, false, frame.Kind == OpCode.Call && ((MethodBase)operand).IsVirtual);
                        break;
                    case OpCode.Newobj:
                        // Delegate constructors take a target and a method object, which
                        // NewDelegate turns into a real delegate instead of invoking the
                        // constructor.
                        if (typeof(Delegate).IsAssignableFrom(((ConstructorInfo)operand).DeclaringType))
                        {
                            NewDelegate((ConstructorInfo)operand);
                        }
                        else
                        {
                            Call((MethodBase)operand, true, false);
                        }
                        break;
                    case OpCode.Ret:
                        // Constructors and void methods leave the stack as it is; only a non-void
                        // method pops its result.
                        if (Body.Method is MethodInfo && ((MethodInfo)Body.Method).ReturnType != typeof(void))
                        {
                            ReturnValue = Pop();
                        }
                        position = -3;
                        break;

                    case OpCode.Ldfld:
                        {
                            FieldInfo field = (FieldInfo)operand;
                            a = Pop();
                            // The instance may be an object, a boxed struct or a reference to one,
                            // and ReadThrough gives the object the field is read from.
                            object target = ReadThrough(a, field.DeclaringType);
                            if (target == null)
                            {
                                throw new NullReferenceException();
                            }
                            Push(Load(field.FieldType, field.GetValue(target)));
                        }
                        break;
                    case OpCode.Stfld:
                        {
                            FieldInfo field = (FieldInfo)operand;
                            b = Pop();
                            a = Pop();
                            object target = ReadThrough(a, field.DeclaringType);
                            if (target == null)
                            {
                                throw new NullReferenceException();
                            }
                            if (field.DeclaringType.IsValueType)
                            {
                                // The field is set on a separate copy so the box read from a is
                                // not changed in place; only the store back through a publishes
                                // the change.
                                target = RuntimeHelpers.GetObjectValue(target);
                                field.SetValue(target, ReadArgument(b, field.FieldType));
                                StoreThrough(a, ArgumentValue.Create(field.DeclaringType, target), field.DeclaringType);
                            }
                            else
                            {
                                field.SetValue(target, ReadArgument(b, field.FieldType));
                            }
                        }
                        break;
                    case OpCode.Ldflda:
                        a = Pop();
                        if (a.IsReference())
                        {
                            // At a native address the field lies at the struct's address plus
                            // Marshal.OffsetOf, its marshaled offset: a field at offset 8 of a
                            // struct at address A is at A + 8.
                            Push(new NativeIntNode(((NativeIntNode)Number(a)).ToIntPtr() + Marshal.OffsetOf(((FieldInfo)operand).DeclaringType, ((FieldInfo)operand).Name)));
                            break;
                        }
                        // A deferred node stays the target, so a write goes back into the struct
                        // it refers to; any other value is read out, which for an object gives the
                        // object itself.
                        Push(new FieldReference((FieldInfo)operand, a is DeferredNode ? a : a.ReadValue(null)));
                        break;
                    case OpCode.Ldsfld:
                        Push(Load(((FieldInfo)operand).FieldType, ((FieldInfo)operand).GetValue(null)));
                        break;
                    case OpCode.Stsfld:
                        ((FieldInfo)operand).SetValue(null, ReadArgument(Pop(), ((FieldInfo)operand).FieldType));
                        break;
                    case OpCode.Ldsflda:
                        // A null target makes the reference read and write the static field.
                        Push(new FieldReference((FieldInfo)operand, null));
                        break;

                    case OpCode.Newarr:
                        // The length goes through Index, so a length beyond int range throws
                        // OverflowException, and Array.CreateInstance rejects a negative one.
                        Push(new ObjectArgument(Array.CreateInstance((Type)operand, Index(Pop()))));
                        break;
                    case OpCode.Ldlen:
                        // The length is pushed as a native int, as ldlen gives it.
                        Push(new NativeIntNode((long)ArrayOf(Pop()).Length));
                        break;
                    case OpCode.Ldelema:
                        {
                            int index = Index(Pop());
                            Array array = ArrayOf(Pop());
                            // Bounds are checked when the address is taken, as ldelema requires.
                            if (index < 0 || index >= array.Length)
                            {
                                throw new IndexOutOfRangeException();
                            }
                            Push(new ArrayElementReference(index, array));
                        }
                        break;
                    case OpCode.Ldelem:
                    case OpCode.Ldelem_I1:
                    case OpCode.Ldelem_U1:
                    case OpCode.Ldelem_I2:
                    case OpCode.Ldelem_U2:
                    case OpCode.Ldelem_I4:
                    case OpCode.Ldelem_U4:
                    case OpCode.Ldelem_I8:
                    case OpCode.Ldelem_I:
                    case OpCode.Ldelem_R4:
                    case OpCode.Ldelem_R8:
                    case OpCode.Ldelem_Ref:
                        {
                            int index = Index(Pop());
                            Array array = ArrayOf(Pop());
                            // Every ldelem form loads by the array's own element type, not the
                            // width the instruction names; a bad index makes GetValue throw
                            // IndexOutOfRangeException.
                            Push(Load(array.GetType().GetElementType(), array.GetValue(index)));
                        }
                        break;
                    case OpCode.Stelem:
                    case OpCode.Stelem_I:
                    case OpCode.Stelem_I1:
                    case OpCode.Stelem_I2:
                    case OpCode.Stelem_I4:
                    case OpCode.Stelem_I8:
                    case OpCode.Stelem_R4:
                    case OpCode.Stelem_R8:
                    case OpCode.Stelem_Ref:
                        {
                            b = Pop();
                            int index = Index(Pop());
                            Array array = ArrayOf(Pop());
                            Type element = array.GetType().GetElementType();
                            // The value is converted to the element type before the type check.
                            object stored = b.ReadValue(element);
                            // An array of a reference type, seen through a base type, refuses a
                            // value of another type as stelem does natively.
                            if (stored != null && !element.IsValueType && !element.IsInstanceOfType(stored))
                            {
                                throw new ArrayTypeMismatchException();
                            }
                            array.SetValue(stored, index);
                        }
                        break;

                    case OpCode.Box:
                        {
                            Type type = (Type)operand;
                            a = Pop();
                            // A value type is read as that type and copied into its own box; a box
                            // of a reference type, as for a generic T that is a class, leaves the
                            // value unchanged.
                            Push(type.IsValueType ? new ObjectArgument(RuntimeHelpers.GetObjectValue(a.ReadValue(type))) : a);
                        }
                        break;
                    case OpCode.Unbox:
                    case OpCode.Unbox_Any:
                    case OpCode.Castclass:
                    case OpCode.Isinst:
                        {
                            Type type = (Type)operand;
                            a = Pop();
                            object value = a.ReadValue(null);
                            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
                            // A value fits when it is null, an instance of the type, or an enum
                            // and a non-enum with the same underlying type: a boxed 3 fits
                            // DayOfWeek and a boxed DayOfWeek fits int, but two different enums
                            // fit each other only by IsInstanceOfType. A Nullable<T> target is
                            // tested against T.
                            bool fits = value == null || underlying.IsInstanceOfType(value)
                                || underlying.IsEnum != value.GetType().IsEnum && (underlying.IsEnum ? Enum.GetUnderlyingType(underlying) : underlying) == (value.GetType().IsEnum ? Enum.GetUnderlyingType(value.GetType()) : value.GetType());
                            if (frame.Kind == OpCode.Isinst)
                            {
                                // isinst keeps the value only when it is non-null and either an
                                // actual instance of the type or a fit for a Nullable target. The
                                // enum and integer pairing alone does not pass, so isinst int on a
                                // boxed DayOfWeek gives null.
                                Push(value != null && fits && (type.IsInstanceOfType(value) || underlying != type) ? a : new ObjectArgument(null));
                                break;
                            }
                            if (!fits)
                            {
                                // castclass, unbox and unbox.any throw on a value that does not
                                // fit, with a message naming both types.
                                throw new InvalidCastException("Unable to cast object of type '" + value.GetType() + "' to type '" + type + "'.");
                            }
                            // castclass, and any reference-type target, push the value unchanged,
                            // because the cast only checks.
                            if (!type.IsValueType || frame.Kind == OpCode.Castclass)
                            {
                                Push(a);
                                break;
                            }
                            // Unboxing null into a non-nullable struct throws; into Nullable<T> it
                            // gives an empty value.
                            if (value == null && underlying == type)
                            {
                                throw new NullReferenceException();
                            }
                            ArgumentValue unboxed = Load(type, RuntimeHelpers.GetObjectValue(value));
                            // unbox pushes a BoxedReceiver around the copied value with its type;
                            // unbox.any pushes the value itself.
                            Push(frame.Kind == OpCode.Unbox ? new BoxedReceiver(unboxed, type) : unboxed);
                        }
                        break;
                    case OpCode.Initobj:
                        // The type's zero value is stored through the address: null for a
                        // reference type, the default instance for a struct.
                        StoreThrough(Pop(), ZeroValue((Type)operand), (Type)operand);
                        break;
                    case OpCode.Ldobj:
                        a = Pop();
                        // A deferred reference loads a copy; a native address is read as the
                        // operand type.
                        Push(a is DeferredNode ? Copy(a) : Load((Type)operand, ReadThrough(a, (Type)operand)));
                        break;
                    case OpCode.Stobj:
                        b = Pop();
                        StoreThrough(Pop(), b, (Type)operand);
                        break;
                    case OpCode.Cpobj:
                        b = Pop();
                        // The source is copied first so the target does not share the source's
                        // node.
                        StoreThrough(Pop(), Copy(b), (Type)operand);
                        break;
                    case OpCode.Ldtoken:
                        // ILReader has already resolved the token, so the member object itself is
                        // pushed.
                        Push(new ObjectArgument(operand));
                        break;
                    case OpCode.Sizeof:
                        {
                            // A small method runs the sizeof instruction itself, where
                            // Marshal.SizeOf would give the marshaled size instead of the managed
                            // one; the method is built afresh each time.
                            DynamicMethod method = new DynamicMethod("sizeof", typeof(int), Type.EmptyTypes, typeof(DynamicEmitHelpers).Module, true);
                            ILGenerator il = method.GetILGenerator();
                            il.Emit(OpCodes.Sizeof, (Type)operand);
                            il.Emit(OpCodes.Ret);
                            Push(new Int32Value((int)method.Invoke(null, null)));
                        }
                        break;
                    case OpCode.Ldftn:
                        // The method object stands in for a function pointer, and NewDelegate
                        // reads it back.
                        Push(new ObjectArgument(operand));
                        break;
                    case OpCode.Ldvirtftn:
                        {
                            object target = Pop().ReadValue(null);
                            if (target == null)
                            {
                                throw new NullReferenceException();
                            }
                            // The method is resolved against the target's runtime type now, so the
                            // delegate later calls the override.
                            Push(new ObjectArgument(ResolveVirtual((MethodInfo)operand, target.GetType())));
                        }
                        break;

                    case OpCode.Throw:
                        // Throwing null throws NullReferenceException instead.
                        throw (Exception)Pop().ReadValue(null) ?? new NullReferenceException();
                    case OpCode.Rethrow:
                        {
                            ExceptionHandlerInfo handler = null;
                            // Among handlers that took an exception, the innermost one holding
                            // savedPosition has the latest start: with handlers over 10 to 30 and
                            // 15 to 20 and savedPosition 17, the 15 to 20 handler wins. With none,
                            // PendingException is thrown.
                            foreach (ExceptionHandlerInfo region in caughtExceptions.Keys)
                            {
                                if (savedPosition >= region.Clause.HandlerStart && savedPosition <= region.Clause.HandlerEnd && (handler == null || region.Clause.HandlerStart > handler.Clause.HandlerStart))
                                {
                                    handler = region;
                                }
                            }
                            throw handler != null ? caughtExceptions[handler] : PendingException;
                        }
                    case OpCode.Leave:
                        // leave empties the evaluation stack before jumping, as the instruction
                        // requires.
                        Stack.Clear();
                        Branch(true);
                        reExecuteRequested = true;
                        break;
                    case OpCode.Endfinally:
                        stopRequested = true;
                        break;
                    case OpCode.Endfilter:
                        // A filter's result is tested with the same HasValue that brtrue uses.
                        handlerAccepted = Pop().HasValue();
                        breakRequested = true;
                        break;

                    case OpCode.Ldind_I1:
                    case OpCode.Ldind_U1:
                    case OpCode.Ldind_I2:
                    case OpCode.Ldind_U2:
                    case OpCode.Ldind_I4:
                    case OpCode.Ldind_U4:
                    case OpCode.Ldind_I8:
                    case OpCode.Ldind_I:
                    case OpCode.Ldind_R4:
                    case OpCode.Ldind_R8:
                    case OpCode.Ldind_Ref:
                        a = Pop();
                        // A deferred reference loads a copy; anything else must be a native
                        // address and is read at the instruction's width.
                        Push(a is DeferredNode ? Copy(a) : ReadAt(((NativeIntNode)Number(a)).ToIntPtr(), frame.Kind));
                        break;
                    case OpCode.Stind_I1:
                    case OpCode.Stind_I2:
                    case OpCode.Stind_I4:
                    case OpCode.Stind_I8:
                    case OpCode.Stind_R4:
                    case OpCode.Stind_R8:
                    case OpCode.Stind_I:
                    case OpCode.Stind_Ref:
                        b = Pop();
                        a = Pop();
                        // The value is popped first, then the address.
                        StoreThrough(a, b, StoredType(frame.Kind));
                        break;
                    case OpCode.Localloc:
                        {
                            int size = Index(Pop());
                            // At least one byte is allocated so a size of 0 still gets an address,
                            // and the block is recorded in AllocatedPointers.
                            IntPtr memory = Marshal.AllocHGlobal(Math.Max(size, 1));
                            if (AllocatedPointers == null)
                            {
                                AllocatedPointers = new List<IntPtr>();
                            }
                            AllocatedPointers.Add(memory);
                            // The block is zero-filled only when the method body asks for
                            // initialized locals.
                            if (Body.Method.GetMethodBody().InitLocals)
                            {
                                Fill(memory, 0, size);
                            }
                            Push(new NativeIntNode(memory));
                        }
                        break;
                    case OpCode.Initblk:
                        {
                            // Popped in reverse order: count, then the fill value, then the
                            // address; only the low byte of the value is used.
                            int count = Index(Pop());
                            byte value = (byte)Number(Pop()).ToInt32().Bits.IntValue;
                            Fill(((NativeIntNode)Number(Pop())).ToIntPtr(), value, count);
                        }
                        break;
                    case OpCode.Cpblk:
                        {
                            // Popped in reverse order: count, then source, then destination
                            // address.
                            int count = Index(Pop());
                            ArgumentValue source = Pop();
                            IntPtr target = ((NativeIntNode)Number(Pop())).ToIntPtr();
                            // The bytes pass through a managed buffer of count bytes before they
                            // are written to the destination.
                            byte[] data = new byte[count];
                            if (source is FieldReference)
                            {
                                // InitializeArray copies the field's initial data into the buffer.
                                RuntimeHelpers.InitializeArray(data, ((FieldReference)source).Field.FieldHandle);
                            }
                            else
                            {
                                Marshal.Copy(((NativeIntNode)Number(source)).ToIntPtr(), data, 0, count);
                            }
                            Marshal.Copy(data, 0, target, count);
                        }
                        break;
                    default:
                        throw new NotSupportedException("The instruction " + frame.Kind + " is not supported.");
                }
            }

            static void Fill(IntPtr address, byte value, int count)
            {
                // Writes byte by byte; a count of 0 or less writes nothing.
                for (int i = 0; i < count; i++)
                {
                    Marshal.WriteByte(address, i, value);
                }
            }
        }
    }
}
