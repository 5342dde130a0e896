using System.Windows;
using System.Windows.Media;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// The nearest T above the element in the visual tree, or in the logical tree where the
        /// visual one ends; null when there is none.
        /// </summary>
        public static T? FindAncestor<T>(this FrameworkElement element) where T : DependencyObject
        {
            DependencyObject? current = element;
            while (current != null && current is not T)
                current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current);

            return current as T;
        }
    }
}
