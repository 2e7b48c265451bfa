/*
 * Picks a data template per item: iOS device tile view models get IosDeviceTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace WALTR.Selectors
{
    public class WhereMyFilesTemplateSelector : DataTemplateSelector
    {
        public WhereMyFilesTemplateSelector()
        {
        }

        public DataTemplate IosDeviceTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Presenters.TileIosDeviceViewModel)
                return this.IosDeviceTemplate;
            // Any other item, including null, gets a new empty template.
            return new DataTemplate();
        }
    }
}
