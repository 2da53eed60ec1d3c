using System;

namespace TaldaTor.Shared
{
    /// <summary>Text that DateAuthority could not read as a date.</summary>
    public class DateParseEventArgs : EventArgs
    {
        public DateParseEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
