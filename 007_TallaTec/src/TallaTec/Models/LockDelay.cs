/*
 * Stands for Models/LockModel.cs until that file is in the build (it waits for WindowModel.IsUnlocked
 * and Lock, issue 11): only the delay PremiumModel.Purchase sets, so that PremiumModel, and with it
 * the autofill authorization window, compile. Delete this file when LockModel.cs comes in.
 */
using System;

namespace TallaTec.Models
{
    public class LockModel
    {
        public static LockModel Instance { get; } = new LockModel();

        private DateTime _delayedUntil;

        /// <summary>Seconds from now during which the idle lock waits; 0 ends the delay.</summary>
        public int DelayLockFor
        {
            set => _delayedUntil = DateTime.Now.AddSeconds(value);
        }

        private LockModel()
        {
        }
    }
}
