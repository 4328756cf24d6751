namespace Normero.Utilities
{
    /// <summary>
    /// Gives the device's model name, or null where there is none.
    /// </summary>
    public interface IModelNameProvider
    {
        string ModelName { get; }
    }
}
