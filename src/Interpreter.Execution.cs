using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {
        internal partial class Interpreter
        {
            internal CachedCall Body;
            internal ArgumentValue[] Arguments;
            internal ArgumentValue[] Locals;
            internal EvalStack Stack;
            internal ArgumentValue ReturnValue;
            internal Exception PendingException;
            internal List<IntPtr> AllocatedPointers;
            int position;
            int savedPosition;
            object operand;
            bool reExecuteRequested;
            bool stopRequested;
            bool breakRequested;
            bool handlerAccepted;
            static Dictionary<Type, int> typeIndexCache;
            static object MethodLock;
            static Dictionary<object, ArgumentValue> NodeCache;
            static object NodeCacheLock;
            static Dictionary<MethodBase, InvokeDelegate> DelegateByMethod;
            static Dictionary<MethodBase, InvokeDelegate> ProxyByMethod;
            static object ProxyLock;
            static Dictionary<ByRefArgumentSet, InvokeDelegate> DelegateBySignature;
            static Dictionary<ByRefArgumentSet, InvokeDelegate> ProxyBySignature;
            static object SignatureLock;
            static Dictionary<ByRefArgumentSet, InvokeDelegate> CompiledBySignature;
            static object CompileLock;
            static Dictionary<Type, BoxingDelegate> IdentityCastCache;
            static object BoxingLock;
            static InitBlockAction initBlockAction;
            static CopyBlockAction copyBlockAction;

            internal void ResumeExecution()
            {
                bool faulted = false;
                Execute(ref faulted);
            }
            /// <summary>
            /// Each pointer is freed inside its own try, so one failed free does not stop the
            /// others. The list is then set to null, so a second Release frees nothing twice.
            /// </summary>
            internal void Release()
            {
                Stack.Clear();
                Locals = null;
                if (AllocatedPointers != null)
                {
                    foreach (IntPtr pointer in AllocatedPointers)
                    {
                        try
                        {
                            Marshal.FreeHGlobal(pointer);
                        }
                        catch { }
                    }
                    AllocatedPointers.Clear();
                    AllocatedPointers = null;
                }
            }
            internal void Execute(ref bool faulted)
            {
                while (true)
                {
                    // A position of -2 or lower ends the run, and the stack is cleared after the
                    // loop.
                    if (position <= -2)
                    {
                        break;
                    }
                    if (reExecuteRequested)
                    {
                        reExecuteRequested = false;
                        // RunFinallyHandlers moves position and savedPosition to each region it
                        // runs, so both are restored afterwards and the loop resumes where it
                        // stopped.
                        int previousSaved = savedPosition;
                        int previousPosition = position;
                        RunFinallyHandlers(savedPosition, position);
                        // A finally whose exception a catch took has run the method to its end.
                        if (position <= -2)
                        {
                            break;
                        }
                        position = previousPosition;
                        savedPosition = previousSaved;
                    }
                    if (breakRequested)
                    {
                        breakRequested = false;
                        return;
                    }
                    if (stopRequested)
                    {
                        stopRequested = false;
                        return;
                    }
                    // savedPosition keeps the start of the current instruction, so a fault is
                    // located there even if ExecuteInstruction moved position.
                    savedPosition = position;
                    ExecutionFrame frame = Body.Instructions[position];
                    operand = frame.Operand;
                    try
                    {
                        ExecuteInstruction(frame);
                    }
                    catch (Exception exception)
                    {
                        // Reflection wraps errors raised by invoked members, so the inner
                        // exception is unwrapped. Clause types are then matched against the real
                        // error.
                        if (exception is TargetInvocationException)
                        {
                            TargetInvocationException invocation = (TargetInvocationException)exception;
                            if (invocation.InnerException != null)
                            {
                                exception = invocation.InnerException;
                            }
                        }
                        PendingException = exception;
                        faulted = true;
                        // The evaluation stack is emptied before any handler runs, and the
                        // exception is then pushed as that handler's only entry.
                        Stack.Clear();
                        int faultingPosition = savedPosition;
                        ExceptionHandlerInfo catchHandler = FindCatchHandler(faultingPosition, exception);
                        List<ExceptionHandlerInfo> enclosing = FindEnclosingClauses(faultingPosition, false);
                        List<ExceptionHandlerInfo> candidates = new List<ExceptionHandlerInfo>();
                        if (catchHandler != null)
                        {
                            candidates.Add(catchHandler);
                        }
                        if (enclosing != null && enclosing.Count > 0)
                        {
                            candidates.AddRange(enclosing);
                        }
                        // Sorting in the order of Body.Regions (inner try first, then a try's
                        // clauses as written) asks each filter before the clauses that follow it,
                        // as the runtime does.
                        candidates.Sort(delegate (ExceptionHandlerInfo x, ExceptionHandlerInfo y)
                        {
                            return Body.Regions.IndexOf(x) - Body.Regions.IndexOf(y);
                        });
                        ExceptionHandlerInfo selected = null;
                        foreach (ExceptionHandlerInfo candidate in candidates)
                        {
                            // A catch is taken without running code. A filter runs from
                            // FilterStart, and it is accepted only if that run sets
                            // handlerAccepted.
                            if (candidate.Clause.Flags == ExceptionHandlingClauseOptions.Clause)
                            {
                                selected = candidate;
                                break;
                            }
                            Stack.Push(new ObjectArgument(exception));
                            savedPosition = candidate.Clause.FilterStart;
                            position = savedPosition;
                            ResumeExecution();
                            if (handlerAccepted)
                            {
                                // Reset here so the next fault starts with the flag cleared.
                                handlerAccepted = false;
                                selected = candidate;
                                break;
                            }
                        }
                        if (selected == null)
                        {
                            // No entry took the exception, so the finally and fault blocks whose try
                            // holds the fault run, and it leaves Execute for the caller.
                            RunFaultOrFinallyHandlers(faultingPosition, int.MaxValue);
                            // A finally whose exception a catch outside it took has run the method
                            // to its end.
                            if (position <= -2)
                            {
                                return;
                            }
                            throw exception;
                        }
                        caughtExceptions[selected] = exception;
                        RunFaultOrFinallyHandlers(faultingPosition, selected.Clause.HandlerStart);
                        // Execution resumes at the handler, in this same loop so that a catch taken
                        // many times does not nest, unless a finally whose exception a catch
                        // outside it took has run the method to its end. A catch inside a finally
                        // leaves that finally running on, so it does not stop the resume.
                        if (position > -2)
                        {
                            Stack.Push(new ObjectArgument(exception));
                            savedPosition = selected.Clause.HandlerStart;
                            position = savedPosition;
                            continue;
                        }
                        return;
                    }
                    position++;
                }
                Stack.Clear();
            }
            internal void RunFaultOrFinallyHandlers(int from, int to)
            {
                if (Body.Regions != null)
                {
                    foreach (ExceptionHandlerInfo handler in Body.Regions)
                    {
                        // Only fault and finally regions run here, and only those whose try
                        // holds the fault at from. RunFinallyHandlers runs only finally regions.
                        if (handler.Clause.Flags == ExceptionHandlingClauseOptions.Fault || handler.Clause.Flags == ExceptionHandlingClauseOptions.Finally)
                        {
                            if (from >= handler.TryStart && from <= handler.TryEnd && handler.Clause.HandlerEnd <= to)
                            {
                                savedPosition = handler.Clause.HandlerStart;
                                position = savedPosition;
                                bool faulted = false;
                                Execute(ref faulted);
                                // A region whose exception a catch outside it took has run the
                                // method to its end, which stops the remaining regions.
                                if (position <= -2)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            internal void RunFinallyHandlers(int from, int to)
            {
                if (Body.Regions != null)
                {
                    foreach (ExceptionHandlerInfo handler in Body.Regions)
                    {
                        // The finally blocks the leave at from exits: their try holds from but not
                        // the target to.
                        if (handler.Clause.Flags == ExceptionHandlingClauseOptions.Finally && from >= handler.TryStart && from <= handler.TryEnd && (to < handler.TryStart || to > handler.TryEnd))
                        {
                            savedPosition = handler.Clause.HandlerStart;
                            position = savedPosition;
                            bool faulted = false;
                            Execute(ref faulted);
                            if (position <= -2)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            internal ExceptionHandlerInfo FindCatchHandler(int offset, Exception exception)
            {
                ExceptionHandlerInfo best = null;
                if (Body.Regions != null)
                {
                    foreach (ExceptionHandlerInfo handler in Body.Regions)
                    {
                        if (handler.Clause != null && handler.Clause.Flags == ExceptionHandlingClauseOptions.Clause)
                        {
                            // A clause takes every exception its type is assignable from, as the
                            // runtime does, and a null CatchType never matches.
                            if (handler.Clause.CatchType != null && handler.Clause.CatchType.IsAssignableFrom(exception.GetType()))
                            {
                                // The range check includes both TryStart and TryEnd.
                                if (offset >= handler.TryStart && offset <= handler.TryEnd)
                                {
                                    if (best == null)
                                    {
                                        best = handler;
                                    }
                                    else if (handler.Clause.HandlerStart < best.Clause.HandlerStart)
                                    {
                                        best = handler;
                                    }
                                }
                            }
                        }
                    }
                }
                return best;
            }
            internal List<ExceptionHandlerInfo> FindEnclosingClauses(int offset, bool option)
            {
                if (Body.Regions == null)
                {
                    return null;
                }
                List<ExceptionHandlerInfo> found = new List<ExceptionHandlerInfo>();
                foreach (ExceptionHandlerInfo handler in Body.Regions)
                {
                    // Only filter regions are collected. An empty result is returned as
                    // null, not as an empty list.
                    if (handler.Clause.Flags == ExceptionHandlingClauseOptions.Filter && offset >= handler.TryStart && offset <= handler.TryEnd)
                    {
                        found.Add(handler);
                    }
                }
                if (found.Count == 0)
                {
                    return null;
                }
                return found;
            }
        }
    }
}
