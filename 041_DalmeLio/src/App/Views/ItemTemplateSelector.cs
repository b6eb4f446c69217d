/*
 * Chooses a data template per item: ReadOnlyBrowserItemViewModel instances get AlternateTemplate
 * and every other item gets DefaultTemplate, both assigned from outside through the properties.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace App.Views
{
    public sealed class ItemTemplateSelector : DataTemplateSelector
    {
        DataTemplate defaultTemplate;

        DataTemplate alternateTemplate;

        public ItemTemplateSelector()
        {
        }

        public DataTemplate DefaultTemplate
        {
            get
            {
                return defaultTemplate;
            }

            set
            {
                defaultTemplate = value;
            }
        }

        public DataTemplate AlternateTemplate
        {
            get
            {
                return alternateTemplate;
            }

            set
            {
                alternateTemplate = value;
            }
        }

        /// <summary>
        /// A null item fails the type test and receives DefaultTemplate; if the chosen property was
        /// never set, null is returned.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is ReadOnlyBrowserItemViewModel))
            {
                return this.DefaultTemplate;
            }

            return this.AlternateTemplate;
        }
    }
}
