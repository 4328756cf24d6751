namespace Normero.Utilities
{
    public class DesktopModelNameProvider : IModelNameProvider
    {
        public string ModelName
        {
            // We don't know any model name on a PC.
            get { return null; } 
        }
    }
}
