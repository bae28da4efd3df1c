/*
 * Base user control whose language follows the current UI culture, so WPF bindings format values
 * accordingly.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Clay4Rhino.Commands.BaseCommand
{
    public abstract class ClayBaseView : UserControl
    {
        protected ClayBaseView()
        {

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
        }
    }


}
