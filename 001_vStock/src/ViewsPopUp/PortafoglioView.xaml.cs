using SlideOverKit;

namespace vStock.ViewsPopUp
{
    /// <summary>The portfolio's slide menu: the stock menu (detail, delete the stock) or the settings menu (delete all).</summary>
    public partial class PortafoglioView : SlideMenuView
    {
        public PortafoglioView()
        {
            InitializeComponent();
        }
    }
}
