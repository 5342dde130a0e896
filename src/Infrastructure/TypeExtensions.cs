/*
 * True when the type implements T, directly or through a base type or another interface.
 */
using System;
using System.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure
{
    public static class TypeExtensions
    {
        public static bool ImplementsInterface<T>(this Type type)
        {
            return type.GetInterfaces().Contains(typeof(T));
        }
    }
}
