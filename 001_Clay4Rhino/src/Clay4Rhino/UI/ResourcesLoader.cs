using System.Linq;
using System.Reflection;
using System.Windows;
using LocalizationGlobal.Localization;

namespace Clay4Rhino.UI
{
    /// <summary>
    /// The resources the panels share: every localized string of the plug-in, keyed by its resource
    /// name, for the views' dynamic resources.
    /// </summary>
    public static class ResourcesLoader
    {
        private static ResourceDictionary _shared;

        /// <summary>Merges the shared dictionary into the element's resources, once.</summary>
        public static void AddResources(this FrameworkElement element)
        {
            if (_shared == null)
            {
                _shared = new ResourceDictionary();
                foreach (var property in typeof(Localize).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                             .Where(p => p.PropertyType == typeof(string)))
                    _shared[property.Name] = property.GetValue(null);
            }

            if (!element.Resources.MergedDictionaries.Contains(_shared))
                element.Resources.MergedDictionaries.Add(_shared);
        }
    }
}
