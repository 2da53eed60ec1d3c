namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// Group a person is added to; the FourColors_* values name the four ancestry quarters
    /// (father's father, father's mother, mother's father, mother's mother).
    /// </summary>
    public enum GroupType
    {
        FourColors,
        FourColors_FF,
        FourColors_FM,
        FourColors_MF,
        FourColors_MM
    }
}
