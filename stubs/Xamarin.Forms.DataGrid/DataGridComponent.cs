// Stand-in for Xamarin.Forms.DataGrid: only the members the project calls.
namespace Xamarin.Forms.DataGrid
{
    public static class DataGridComponent
    {
        public static void Init() { }
    }
}
