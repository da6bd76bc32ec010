using Xamarin.Forms;

namespace vStock.UserControls
{
    public partial class TextBox : ContentView
    {
        public TextBox()
        {
            InitializeComponent();
        }
    }

    internal class TextBoxControl : ExtendedEntry
    {
        /// <summary>
        /// Input shows no border, uses the text keyboard and is capped at 255 characters.
        /// </summary>
        public TextBoxControl()
        {

            HasBorder = false;
            Keyboard = Keyboard.Text;
            MaxLength = 255;
        }

        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(object), typeof(CustomImage));

        public float CornerRadius
        {
            get => (float)GetValue(TagProperty);
            set => SetValue(TagProperty, value);
        }

    }
}
