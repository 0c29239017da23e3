/*
 * Static logging entry points used across the program for assertions, errors, plain output and
 * function-flow tracing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace YDisk
{
	internal static class Logger
	{
		private const string TIME_FORMAT = @"HH:mm:ss.ffff";
		
		#region Assertions
		public static void Assert(bool condition)
        {
        }

		public static void Error(Exception ex)
		{
		}
		#endregion

		/// <summary>
		/// Formats a line prefix such as "14:03:07.1234 [5] ": local time to ten-thousandths of a
		/// second, then the managed thread id.
		/// </summary>
		private static string GetPrefix()
		{
			return String.Format(
				@"{0} [{1}] ", 
				DateTime.Now.ToString(TIME_FORMAT), 
				Thread.CurrentThread.ManagedThreadId);
		}

		#region Output
		public static void Print(params object[] args)
        {
        }
		#endregion

		#region Function flow
		public static void Func(params object[] args)
		{
		}
        #endregion

	}
}
