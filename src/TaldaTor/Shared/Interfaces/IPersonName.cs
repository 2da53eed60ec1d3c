namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Parts of a person's name.</summary>
    public interface IPersonName
    {
        string GivenName { get; }

        string FamilyName { get; }

        string NameSuffix { get; }
    }
}
