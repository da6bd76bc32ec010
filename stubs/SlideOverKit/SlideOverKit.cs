// Stand-in for SlideOverKit: a page that holds a slide-in menu view, shown and hidden on request.
// The device prints the menu while it is shown.
using Xamarin.Forms;

namespace SlideOverKit
{
    public class SlideMenuView : ContentView
    {
        public bool IsShown { get; internal set; }
    }

    public class MenuContainerPage : ContentPage
    {
        SlideMenuView slideMenu;

        public SlideMenuView SlideMenu
        {
            get => slideMenu;
            set
            {
                slideMenu = value;
                if (value != null)
                    value.Parent = this;
            }
        }

        public void ShowMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = false;
        }
    }
}
