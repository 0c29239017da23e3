using System;
using System.Collections.Generic;

namespace TallaTec.Models
{
    /// <summary>
    /// Keeps the lines that Support.Log writes during this run, each with its time, for the log
    /// dialog.
    /// </summary>
    public class LogModel
    {
        private const int MAX_LINES = 1000;

        public static LogModel Instance { get; } = new LogModel();

        private readonly List<string> _lines = new List<string>();

        private LogModel() { }

        public void Add(string message)
        {
            lock (_lines)
            {
                if (_lines.Count == MAX_LINES)
                {
                    _lines.RemoveAt(0);
                }
                _lines.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
            }
        }

        public string GetText()
        {
            lock (_lines)
            {
                return string.Join(Environment.NewLine, _lines);
            }
        }

        public void EraseData()
        {
            lock (_lines)
            {
                _lines.Clear();
            }
        }
    }
}
