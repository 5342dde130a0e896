/*
 * Something that exposes a read-only Name string.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public interface INamed
    {
        string Name { get; }
    }
}
