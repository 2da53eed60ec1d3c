namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Gives the provider of the person lists of the dynamic filters (IDynamicFilterProvider.DynamicFilterIdProviderFactory).</summary>
    public interface IDynamicFilterIdProviderFactory
    {
        IDynamicFilterIdProvider GetDynamicFilterIdProvider();
    }
}
