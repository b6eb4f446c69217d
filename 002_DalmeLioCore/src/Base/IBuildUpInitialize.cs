namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Called by ContainerExtensions.BuildUp once the object's properties are injected.
    /// </summary>
    public interface IBuildUpInitialize
    {
        void OnBuiltUp();
    }
}
