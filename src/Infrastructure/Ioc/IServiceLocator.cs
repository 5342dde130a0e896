/*
 * Resolves services either by generic type or by runtime Type.
 */
using System;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();

        object GetInstance(Type type);
    }
}
