namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc
{
    /// <summary>
    /// Runs once the container is built, for work that needs resolved services.
    /// </summary>
    public interface IModuleInitializer
    {
        void Initialize();
    }
}
