using Ancestry.PersonModel;

namespace VELBELIO.Services.FamilySearch
{
    /// <summary>
    /// A person read from the FamilySearch tree: the person model's person plus its ordinance status.
    /// </summary>
    public class FsPerson : Person
    {
        public string OrdinanceStatus { get; set; }
    }
}
