/*
 * XAML markup extension that replaces its Text with the localized string for that key via
 * L10n.Localize; a null Text yields null.
 */
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace vStock
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            return L10n.Localize(Text, Text);
        }
    }

}
