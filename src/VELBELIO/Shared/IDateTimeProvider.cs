using System;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Source of the current time.
    /// </summary>
    public interface IDateTimeProvider
    {
        DateTime CurrentUTC { get; }
    }
}
