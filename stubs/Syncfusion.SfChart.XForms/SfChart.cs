// Stand-in for Syncfusion's SfChart: a chart view that keeps the series bound to it, so the
// device can print their points.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
    }
}
