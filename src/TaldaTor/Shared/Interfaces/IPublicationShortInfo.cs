namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Summary of a publication (everything but its XML).</summary>
    public interface IPublicationShortInfo
    {
        PublicationID ID { get; }

        /// <summary>Size in kilobytes.</summary>
        int Size { get; }

        string Type { get; }

        string Name { get; }

        PublicationAttributes Attributes { get; }

        PublicationCategory Category { get; }

        int Context { get; }
    }
}
