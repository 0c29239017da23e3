/*
 * Takes the diagnostic calls made across the driver, token storage and dialog. Every method body
 * is empty.
 */
using System;

namespace Dropbox
{
	internal static class DebugLog
	{
		public static void Assert ( bool condition )
		{
		}

		public static void Error ( Exception ex )
		{
		}

		public static void Print ( params object[] args )
		{
		}

		public static void Func ( params object[] args )
		{
		}
	}
}
