using System;

namespace VELBELIO.Shared
{
    /// <summary>
    /// The clock the library stamps records with; Instance can be replaced (e.g. by a fixed clock).
    /// </summary>
    public class DateTimeProvider : IDateTimeProvider
    {
        private static IDateTimeProvider _instance = new DateTimeProvider();

        public static IDateTimeProvider Instance
        {
            get => _instance;
            set => _instance = value ?? new DateTimeProvider();
        }

        public DateTime CurrentUTC => DateTime.UtcNow;
    }
}
