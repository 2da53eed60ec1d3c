namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>One coloured filter a person belongs to, as read by the dynamic-filter provider.</summary>
    public class DynamicFilterPersonColorInfo
    {
        /// <summary>ID of the dynamic filter.</summary>
        public long ItemID { get; set; }

        /// <summary>DynamicFilterType of the filter.</summary>
        public int Type { get; set; }

        /// <summary>The filter's colour list as stored.</summary>
        public string Colors { get; set; }

        /// <summary>The person's colour index in the filter.</summary>
        public long ColorIndex { get; set; }
    }
}
