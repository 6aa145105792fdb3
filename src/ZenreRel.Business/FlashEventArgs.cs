using System;

namespace ZenreRel.Business
{
    /// <summary>
    /// One line of output from a flashing run.
    /// </summary>
    public class FlashEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
