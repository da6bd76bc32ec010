/*
 * Event data that pairs a view with the model object it belongs to, both fixed at construction and
 * exposed read-only.
 */
using System;
using Xamarin.Forms;

namespace vStock.UserControls
{
    public class RepeaterViewItemAddedEventArgs : EventArgs
    {
        readonly View view;
        readonly object model;

        public RepeaterViewItemAddedEventArgs(View view, object model)
        {
            this.view = view;
            this.model = model;
        }

        public View View => view;

        public object Model => model;
    }
}
