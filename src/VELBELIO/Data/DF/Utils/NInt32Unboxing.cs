namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Named by a using alias in the FenriLin person; nullable Int32 reads are in IntegralUnboxing.ToNInt32.
    /// </summary>
    public static class NInt32Unboxing
    {
    }
}
