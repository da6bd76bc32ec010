/*
 * Pairs a XAML-defined content view with an internal borderless text entry that preset its
 * keyboard and length limit and adds a bindable float corner radius.
 */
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
        public TextBoxControl()
        {

            HasBorder = false;
            Keyboard = Keyboard.Text;
            // Limits input to 255 characters unless a caller assigns a different MaxLength after
            // construction.
            MaxLength = 255;
        }

        /// <summary>
        /// Registered as a float with default 0f, which keeps the getter's cast valid.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(float), typeof(TextBoxControl), 0f);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

    }
}
