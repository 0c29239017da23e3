using System;
using System.Runtime.CompilerServices;
using TallaTec.Models;

namespace TallaTec.Support
{
    /// <summary>
    /// The program's log that the user can show and send (LogModel keeps it): what happened to the
    /// databases, sync and imports, without secrets.
    /// </summary>
    public static class Log
    {
        public static void Message(string message)
        {
            LogModel.Instance.Add(message);
        }

        public static void Argument(string message, string argument)
        {
            Message(message + argument);
        }

        public static void Error(Exception e)
        {
            Message("Error: " + e.Message);
        }

        public static void Func([CallerMemberName] string name = "")
        {
            Message(name);
        }
    }
}
