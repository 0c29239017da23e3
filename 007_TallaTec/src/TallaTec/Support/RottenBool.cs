/*
 * A flag that goes stale: what it was set to holds for a number of seconds after it was set, then it
 * reads false (the autofill authorization result waits this way for the extension to fetch it).
 */
using System;

namespace TallaTec.Support
{
    public class RottenBool
    {
        private readonly int _validitySeconds;
        private bool _value;
        private DateTime _time;

        public RottenBool() : this(false)
        {
        }

        public RottenBool(bool value, int validitySeconds = 30)
        {
            _validitySeconds = validitySeconds;
            Value = value;
        }

        public bool Value
        {
            get => _value && DateTime.Now <= _time.AddSeconds(_validitySeconds);
            set
            {
                _value = value;
                _time = DateTime.Now;
            }
        }
    }
}
