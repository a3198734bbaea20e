// Replacement for FontAwesome.WPF (not served by NuGet here): the icon font is art the project lacks, so the glyph is blank.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        Suitcase,
        Clipboard,
        Plane,
        Book,
        FighterJet,
        Weixin,
        Globe,
        Gamepad,
        SearchPlus,
        SearchMinus,
        RotateLeft,
        RotateRight,
        SunOutline,
        MoonOutline,
        LightbulbOutline,
        ArrowsAlt
    }

    public class FontAwesome : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(FontAwesome));

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }
    }
}
