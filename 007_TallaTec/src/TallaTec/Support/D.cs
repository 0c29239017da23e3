/*
 * Debug trace of the program. Silent unless a debugger is attached or the environment variable
 * TALLATEC_DEBUG is set, when every call is written to the error output.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace TallaTec
{
    public static class D
    {
        private static readonly bool ENABLED =
            Debugger.IsAttached || Environment.GetEnvironmentVariable("TALLATEC_DEBUG") != null;

        /// <summary>Set by NoDebug: the arguments of the current call hold secrets and are not traced.</summary>
        [ThreadStatic] private static bool _noDebug;

        public static void Func(params object[] args)
        {
            if (!ENABLED)
            {
                return;
            }

            _noDebug = false;
            var method = new StackFrame(1).GetMethod();
            Write($"{method.DeclaringType?.Name}.{method.Name}({string.Join(", ", args.Select(a => a ?? "null"))})");
        }

        /// <summary>Func as the models that trace through themselves call it: this.Debug(args).</summary>
        public static void Debug(this object self, params object[] args)
        {
            if (ENABLED)
            {
                _noDebug = false;
                var method = new StackFrame(1).GetMethod();
                Write($"{method.DeclaringType?.Name}.{method.Name}({string.Join(", ", args.Select(a => a ?? "null"))})");
            }
        }

        public static void NoDebug()
        {
            _noDebug = true;
        }

        public static void Print(string message)
        {
            if (ENABLED && !_noDebug)
            {
                Write("  " + message);
            }
        }

        public static void Error(Exception e)
        {
            Error(e?.ToString());
        }

        public static void Error(string message)
        {
            if (ENABLED)
            {
                Write("  ERROR: " + message);
            }
        }

        public static void Assert(bool condition)
        {
            if (ENABLED && !condition)
            {
                Write("  ASSERTION FAILED: " + new StackTrace(1, true));
            }
        }

        private static void Write(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
