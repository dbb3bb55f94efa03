/*
 * Compares native and interpreted runs of samples that throw, catch, filter, rethrow and run
 * finally blocks, alone, nested and inside loops. Samples whose first parameter is a List<string>
 * go through Same. For each run, Outcome supplies a fresh log as argument zero and folds the
 * result or exception, plus the log, into one string. Same asserts those strings are equal for
 * each case. The other samples go straight to Run.Same, and one test checks that an uncaught
 * exception leaves the interpreter as its own type and message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace DynamicIL.Tests
{
    public class ExceptionTests
    {
        /// <summary>
        /// The type whose static samples every test runs.
        /// </summary>
        static readonly Type T = typeof(ExceptionTests);

        /// <summary>
        /// The result, or the exception's type and message, followed by what the sample logged.
        /// </summary>
        static string Outcome(bool native, string name, params object[] arguments)
        {
            // A new log per call keeps the native run's entries out of the interpreted outcome.
            List<string> log = new List<string>();
            object[] all = new object[arguments.Length + 1];
            all[0] = log;
            arguments.CopyTo(all, 1);
            string result;
            try
            {
                // Prefixing "" turns a null result into an empty string instead of failing. A
                // caught exception becomes, for example, "System.InvalidOperationException: pass".
                result = "" + (native ? Run.Native(T, name, all) : Run.Interpreted(T, name, all));
            }
            catch (Exception e)
            {
                result = e.GetType() + ": " + e.Message;
            }
            return result + " | " + string.Join(",", log);
        }

        static void Same(string name, params object[][] cases)
        {
            // With no cases given, the sample runs once with no arguments besides the log.
            foreach (object[] arguments in cases.Length == 0 ? new[] { new object[0] } : cases)
            {
                Assert.Equal(Outcome(true, name, arguments), Outcome(false, name, arguments));
            }
        }

        static int Divide(int a, int b) { try { return a / b; } catch (DivideByZeroException) { return -1; } }

        /// <summary>
        /// ArgumentNullException derives from ArgumentException, so null returns
        /// "ArgumentNullException s" and "ab" returns "ab".
        /// </summary>
        static string CatchBase(string s)
        {
            try { if (s == null) throw new ArgumentNullException("s"); return s; }
            catch (ArgumentException e) { return e.GetType().Name + " " + e.ParamName; }
        }

        /// <summary>
        /// "take" passes the filter, logs "caught" and returns 1. Any other message fails the
        /// filter, so the exception escapes with an empty log.
        /// </summary>
        static int Filter(List<string> log, string m)
        {
            try { throw new InvalidOperationException(m); }
            catch (Exception e) when (e.Message == "take") { log.Add("caught"); return 1; }
        }

        /// <summary>
        /// Mode 0 returns 0 and mode 1 returns 1. Mode 2 throws, so Outcome records the exception.
        /// In all three the log is "try,finally".
        /// </summary>
        static int Finally(List<string> log, int mode)
        {
            try
            {
                log.Add("try");
                if (mode == 1) return 1;
                if (mode == 2) throw new InvalidOperationException("passes");
            }
            finally { log.Add("finally"); }
            return 0;
        }

        /// <summary>
        /// For n = 0 the log is "inner,inner finally" before "outer catch" returns. For n = 5 it is
        /// "inner,2,inner finally" and the result is "done".
        /// </summary>
        static string Nested(List<string> log, int n)
        {
            try
            {
                try { log.Add("inner"); log.Add("" + 10 / n); }
                finally { log.Add("inner finally"); }
            }
            catch (DivideByZeroException) { return "outer catch"; }
            return "done";
        }

        /// <summary>
        /// The bare throw rethrows the same exception, so the outer catch returns "outer again"
        /// after "inner" was logged.
        /// </summary>
        static string Rethrow(List<string> log)
        {
            try
            {
                try { throw new InvalidOperationException("again"); }
                catch (InvalidOperationException) { log.Add("inner"); throw; }
            }
            catch (Exception e) { return "outer " + e.Message; }
        }

        /// <summary>
        /// FormatException is not an ArgumentException, so for n &gt; 0 nothing here catches it.
        /// </summary>
        static int Unhandled(int n)
        {
            try { if (n > 0) throw new FormatException("bad " + n); return n; }
            catch (ArgumentException) { return -1; }
        }

        [Fact]
        public void CatchReturnsAValue() { Run.Same(T, "Divide", new object[] { 7, 2 }, new object[] { 7, 0 }); }

        [Fact]
        public void CatchOfABaseTypeTakesADerivedException() { Run.Same(T, "CatchBase", new object[] { null }, new object[] { "ab" }); }

        [Fact]
        public void FilterTakesOneAndLetsAnotherPass() { Same("Filter", new object[] { "take" }, new object[] { "pass" }); }

        [Fact]
        public void FinallyRunsOnEveryExit() { Same("Finally", new object[] { 0 }, new object[] { 1 }, new object[] { 2 }); }

        [Fact]
        public void InnerFinallyRunsBeforeOuterCatch() { Same("Nested", new object[] { 0 }, new object[] { 5 }); }

        [Fact]
        public void RethrowIsCaughtOutside() { Same("Rethrow"); }

        [Fact]
        public void UnhandledExceptionLeavesAsItself()
        {
            // Assert.Throws requires exactly FormatException, so an exception wrapped in another
            // type would fail the test.
            FormatException e = Assert.Throws<FormatException>(() => Run.Interpreted(T, "Unhandled", 3));
            Assert.Equal("bad 3", e.Message);
        }


        /// <summary>
        /// Even i throws and adds 1, and odd i adds 10. n = 5 gives 3 + 20 = 23, and n = 50000
        /// gives 275000, entering the protected region once per iteration.
        /// </summary>
        static int CatchInLoop(int n)
        {
            int total = 0;
            for (int i = 0; i < n; i++)
            {
                try { if (i % 2 == 0) throw new InvalidOperationException(); total += 10; }
                catch (InvalidOperationException) { total++; }
            }
            return total;
        }

        /// <summary>
        /// For n = 5: i = 0 appends "0f", continue at 1 still appends "f", 2 appends "2f", and
        /// break at 3 appends "f", giving "0ff2ff".
        /// </summary>
        static string FinallyInLoop(int n)
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < n; i++)
            {
                try { if (i == 1) continue; if (i == 3) break; s.Append(i); }
                finally { s.Append('f'); }
            }
            return s.ToString();
        }

        /// <summary>
        /// The return value is taken before the inner finally sets x to 0, so n = 7 returns 7 with
        /// log "inner,outer".
        /// </summary>
        static int ReturnThroughTwo(List<string> log, int n)
        {
            int x = n;
            try { try { return x; } finally { log.Add("inner"); x = 0; } }
            finally { log.Add("outer"); }
        }

        /// <summary>
        /// For n = 0 the log is "try,after" and 0 is returned. For n = 4 the finally throws,
        /// "after" is skipped, and the log is "try,from finally" with result -4.
        /// </summary>
        static int ThrowFromFinally(List<string> log, int n)
        {
            try { try { log.Add("try"); } finally { if (n > 0) throw new FormatException("from finally"); } log.Add("after"); }
            catch (FormatException e) { log.Add(e.Message); return -n; }
            return n;
        }

        /// <summary>
        /// n = 0: the finally's own exception is caught inside it, so "return" comes back. n = 1:
        /// the pending InvalidOperationException survives to the outer filter and "passes" is
        /// returned. n = 2: the inner filter fails, so the FormatException replaces the pending one
        /// and "from finally" is returned, logging only "outer finally".
        /// </summary>
        static string CatchInsideFinally(List<string> log, int n)
        {
            try
            {
                try
                {
                    try { if (n == 0) return "return"; throw new InvalidOperationException("passes"); }
                    finally
                    {
                        try { throw new FormatException("from finally"); }
                        catch (FormatException) when (n < 2) { log.Add("inner catch"); }
                    }
                }
                finally { log.Add("outer finally"); }
            }
            catch (InvalidOperationException e) when (n == 1) { return e.Message; }
            catch (FormatException e) { return e.Message; }
        }

        /// <summary>
        /// n = 0 returns 0 and n = 1 logs "catch". n = 2 escapes uncaught. All three log "outer
        /// finally" but never "sibling finally", because that try was not entered. n = 3 logs
        /// "sibling,sibling finally,outer finally" and returns 1.
        /// </summary>
        static int OnlyTheFinallyExited(List<string> log, int n)
        {
            try
            {
                try
                {
                    if (n == 0) return 0;
                    if (n == 1) throw new FormatException("caught");
                    if (n == 2) throw new InvalidOperationException("passes");
                    try { log.Add("sibling"); } finally { log.Add("sibling finally"); }
                }
                catch (FormatException) { log.Add("catch"); }
            }
            finally { log.Add("outer finally"); }
            return 1;
        }

        /// <summary>
        /// Clauses are tried top to bottom. "a" returns 1, "b" returns 2, and "c" falls to the last
        /// clause, logging "c" and returning 3.
        /// </summary>
        static int FilterOrder(List<string> log, string m)
        {
            try { throw new InvalidOperationException(m); }
            catch (Exception e) when (e.Message == "a") { return 1; }
            catch (InvalidOperationException) when (m == "b") { return 2; }
            catch (Exception e) { log.Add(e.Message); return 3; }
        }

        /// <summary>
        /// "b" fails the inner filter and is taken by the outer catch, returning 2.
        /// </summary>
        static int FilterInsideCatch(List<string> log, string m)
        {
            try
            {
                try { throw new InvalidOperationException(m); }
                catch (Exception e) when (e.Message == "a") { return 1; }
            }
            catch (InvalidOperationException) { return 2; }
        }

        /// <summary>
        /// After the nested FormatException is caught, the bare throw still rethrows "first", which
        /// is returned with log "second caught".
        /// </summary>
        static string RethrowAfterInnerCatch(List<string> log)
        {
            try
            {
                try { throw new InvalidOperationException("first"); }
                catch (InvalidOperationException)
                {
                    try { throw new FormatException("second"); } catch (FormatException) { log.Add("second caught"); }
                    throw;
                }
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// "x" makes int.Parse throw, logging "FormatException,finally" and returning -1. "12"
        /// returns 12 and logs "finally".
        /// </summary>
        static int CalledMethodThrows(List<string> log, string s)
        {
            try { return int.Parse(s); }
            catch (FormatException e) { log.Add(e.GetType().Name); return -1; }
            finally { log.Add("finally"); }
        }

        [Fact]
        public void CatchInsideALoopKeepsLooping() { Run.Same(T, "CatchInLoop", new object[] { 5 }, new object[] { 50000 }); }

        [Fact]
        public void FinallyRunsOnContinueAndBreak() { Run.Same(T, "FinallyInLoop", new object[] { 5 }); }

        [Fact]
        public void OnlyTheFinallyBlocksExitedRunInnerFirst()
        {
            Same("ReturnThroughTwo", new object[] { 7 });
            Same("ThrowFromFinally", new object[] { 0 }, new object[] { 4 });
            Same("OnlyTheFinallyExited", new object[] { 0 }, new object[] { 1 }, new object[] { 2 }, new object[] { 3 });
            Same("CatchInsideFinally", new object[] { 0 }, new object[] { 1 }, new object[] { 2 });
        }

        [Fact]
        public void HandlersAreTriedInnerFirstAndInOrder()
        {
            Same("FilterOrder", new object[] { "a" }, new object[] { "b" }, new object[] { "c" });
            Same("FilterInsideCatch", new object[] { "a" }, new object[] { "b" });
        }

        [Fact]
        public void RethrowThrowsTheHandlersOwnException() { Same("RethrowAfterInnerCatch"); }

        [Fact]
        public void CalledMethodExceptionIsCaughtAsItself() { Same("CalledMethodThrows", new object[] { "x" }, new object[] { "12" }); }
    }
}
