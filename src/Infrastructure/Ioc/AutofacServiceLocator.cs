/*
 * Resolves services from the Autofac lifetime scope it is given; a type that is not registered
 * makes Resolve throw rather than return null.
 */
using System;
using Autofac;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc
{
    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly ILifetimeScope _scope;

        public AutofacServiceLocator(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public T GetInstance<T>()
        {
            return _scope.Resolve<T>();
        }

        public object GetInstance(Type type)
        {
            return _scope.Resolve(type);
        }
    }
}
