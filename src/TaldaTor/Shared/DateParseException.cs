using System;

namespace TaldaTor.Shared
{
    /// <summary>Thrown by DateAuthority.ParseDate for text that is not a date.</summary>
    public class DateParseException : Exception
    {
        public DateParseException(string text)
            : base("Not a date: '" + text + "'")
        {
            Text = text;
        }

        public string Text { get; }
    }
}
