/*
 * Gives the driver one place for assertions, errors, messages and call traces; every method body
 * is empty.
 */
using System;
using System.Runtime.CompilerServices;

namespace GDrive {
internal static class Logger {

    public static void Assert(bool condition) {
    }

    public static void Error(Exception ex) {
    }

    public static void Print(params object[] args) {
    }

    public static void Func(params object[] args) {
    }
}
}
