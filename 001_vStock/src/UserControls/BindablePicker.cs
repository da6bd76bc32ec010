/*
 * Keeps a bindable list and a bindable selected object in step with the picker's plain text rows.
 * When ItemsSource changes, OnItemsSourceChanged rebuilds Items from it, and the text shown for
 * each element is either its ToString or the value of the property named by DisplayMember. When
 * the user picks a row, OnSelectedIndexChanged copies the element at that index back into
 * SelectedItem.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections;
using System.Reflection;
using Xamarin.Forms;

namespace vStock.UserControls
{
    public class BindablePicker : Picker
    {
        public BindablePicker()
        {
            // Subscribing here means every index change, whether from the user or from code,
            // refreshes SelectedItem.
            SelectedIndexChanged += OnSelectedIndexChanged;
        }

        #region ItemsSource
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<BindablePicker, IList>(
            o => o.ItemsSource,
            default(IList),
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Read only when ItemsSource changes, so setting it after ItemsSource leaves the rows
        /// already built unchanged.
        /// </summary>
        public string DisplayMember { get; set; }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Row positions match list positions one to one, which is what lets OnSelectedIndexChanged
        /// index ItemsSource directly.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, IList oldvalue, IList newvalue)
        {
            var picker = bindable as BindablePicker;
            if (picker != null)
            {
                picker.Items.Clear();

                if (newvalue == null)
                {
                    // A null list leaves the picker empty rather than failing.
                    return;
                }

                foreach (var source in newvalue)
                {
                    if (string.IsNullOrEmpty(picker.DisplayMember))
                    {
                        picker.Items.Add(source.ToString());
                    }
                    else
                    {
                        // If the element has no such property, or its value is null, the row text
                        // becomes an empty string, so the row count still equals the list count.
                        var prop = source.GetType().GetRuntimeProperty(picker.DisplayMember);
                        picker.Items.Add(prop?.GetValue(source)?.ToString() ?? "");
                    }
                }
            }
        }
        #endregion ItemsSource

        #region SelectedItem
        public static BindableProperty SelectedItemProperty = BindableProperty.Create<BindablePicker, object>(
             o => o.SelectedItem,
             default(object),
             defaultBindingMode: BindingMode.TwoWay);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        #endregion SelectedItem

        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // An index of -1, meaning nothing is chosen, or an index past the last row gives a
            // null SelectedItem.
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
            {
                SelectedItem = null;
            }
            else
            {
                SelectedItem = ItemsSource[SelectedIndex];
            }
        }
    }
}
