/*
 * A Picker whose list and selection can both be bound two-way. Setting ItemsSource rebuilds Items
 * from each element's ToString text. When the user picks an entry, SelectedIndexChanged writes
 * that entry's text into SelectedItem, so SelectedItem holds a string rather than the source
 * object. When SelectedItem is set through a binding, the control looks up its ToString text in
 * Items and moves SelectedIndex to it.
 */
using System.Collections;
using Xamarin.Forms;

namespace FileSearch.App.Controls
{
    public class BindablePicker : Picker
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: "ItemsSource",
            returnType: typeof(IEnumerable),
            declaringType: typeof(BindablePicker),
            defaultValue: default(IEnumerable),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnItemsSourceChanged);

        public static BindableProperty SelectedItemProperty = BindableProperty.Create(
            propertyName: "SelectedItem",
            returnType: typeof(object),
            declaringType: typeof(BindablePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedItemChanged);

        public BindablePicker()
        {
            SelectedIndexChanged += OnSelectedIndexChanged;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Hides Picker.SelectedItem with a property backed by SelectedItemProperty, so bindings go
        /// to this control's own two-way property.
        /// </summary>
        public new object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Bindable property changed delegate
            var picker = (BindablePicker)bindable;
            // The list is cleared before the null check, so setting ItemsSource to null leaves the
            // picker empty.
            picker.Items.Clear();
            var enumerable = newvalue as IEnumerable;
            if (enumerable != null)
                foreach (var item in enumerable)
                    picker.Items.Add(item.ToString());
        }

        void OnSelectedIndexChanged(object sender, System.EventArgs eventArgs)
        {
            // An index of -1, or one past the end after Items shrinks, clears SelectedItem.
            // Otherwise the displayed string is stored.
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
                SelectedItem = null;
            else
                SelectedItem = Items[SelectedIndex];
        }


        static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Bindable property changed delegate
            var picker = (BindablePicker)bindable;
            // A null value leaves the current index as it is. Text that matches no entry gives
            // IndexOf -1, which clears the selection, and with duplicate texts the first match
            // wins.
            if (newvalue != null)
                picker.SelectedIndex = picker.Items.IndexOf(newvalue.ToString());
        }
    }
}
