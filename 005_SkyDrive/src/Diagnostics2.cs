/*
 * Diagnostic hooks that take their arguments and do nothing, so their calls have no effect.
 */
using System;

namespace SkyDrive
{
  static class Diagnostics2
  {
    public static void Assert(bool condition)
    {
    }

    public static void Error(Exception ex)
    {
    }

    public static void Print(params object[] args)
    {
    }

    public static void Func(params object[] args)
    {
    }
  }
}
