using System.Linq;
using System.Reflection;
using System.Windows;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    /// <summary>
    /// Adds to the application's resources a DataTemplate for each "XViewModel" that has an
    /// "XView" in the same namespace, so content of a view model type shows its view.
    /// </summary>
    public class ViewModelBinder
    {
        public void BindAll(Assembly assembly)
        {
            var types = assembly.GetTypes();
            foreach (var viewModelType in types.Where(t => t.IsClass && !t.IsAbstract && t.ToString().EndsWith("ViewModel")))
            {
                var viewTypeName = viewModelType.ToString().RemoveFromEnd("Model");
                var viewType = types.FirstOrDefault(t => t.ToString() == viewTypeName && typeof(FrameworkElement).IsAssignableFrom(t));
                if (viewType == null)
                    continue;

                var template = new DataTemplate(viewModelType) { VisualTree = new FrameworkElementFactory(viewType) };
                Application.Current.Resources.Add(template.DataTemplateKey, template);
            }
        }
    }
}
