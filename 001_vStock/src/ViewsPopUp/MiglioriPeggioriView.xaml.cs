using SlideOverKit;
using Xamarin.Forms.Xaml;

namespace vStock.ViewsPopUp
{
    /// <summary>The slide menu of a best/worst stock: add it to the watch list or open its detail.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiglioriPeggioriView : SlideMenuView
    {
        public MiglioriPeggioriView()
        {
            InitializeComponent();
        }
    }
}
