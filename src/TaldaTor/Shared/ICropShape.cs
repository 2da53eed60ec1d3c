namespace TaldaTor.Shared
{
    /// <summary>Crop region of a person's preferred picture (CropRect is one shape).</summary>
    public interface ICropShape
    {
    }
}
