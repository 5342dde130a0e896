/*
 * Finds the window initializer class for a view model type by naming convention and caches the
 * result for each type. The type's full name must end in "ViewModel". That suffix is removed and
 * "WindowInitializer" is appended, so "X.MainViewModel" looks for "X.MainWindowInitializer". The
 * match must be a public, non-abstract class in the view model's assembly that implements
 * IWindowInitializer. A failed lookup caches null too, so each view model type triggers at most
 * one scan of the assembly's exported types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public class ViewWindowInitializerFinder
    {
        private readonly Dictionary<Type, Type> _viewModelWindowInitializers = new();
        private const string ViewModelSuffix = "ViewModel";
        private const string WindowInitializerSuffix = "WindowInitializer";

        public Type? FindWindowInitializerType(Type viewModelType)
        {
            // ToString gives the full name including the namespace, so the comparison at the end
            // of GetWindowInitializerType also has to match the namespace.
            if (!viewModelType.ToString().EndsWith(ViewModelSuffix))
                throw new ArgumentException($"ViewModel type name '{viewModelType}' does not end with '{ViewModelSuffix}'.");

            if (!_viewModelWindowInitializers.TryGetValue(viewModelType, out Type? viewModelWindowInitializer))
            {
                viewModelWindowInitializer = GetWindowInitializerType(viewModelType);
                _viewModelWindowInitializers.Add(viewModelType, viewModelWindowInitializer);
            }

            return viewModelWindowInitializer;
        }

        private static Type? GetWindowInitializerType(Type viewModelType)
        {
            string windowInitialzerTypeName = viewModelType.ToString().RemoveFromEnd(ViewModelSuffix) + WindowInitializerSuffix;
            return viewModelType.Assembly.GetExportedTypes()
                .FirstOrDefault(t => t.IsClass && 
                                     !t.IsAbstract && 
                                     t.ToString() == windowInitialzerTypeName && 
                                     t.ImplementsInterface<IWindowInitializer>());
        }
    }

}
