/*
 * A table cell that shows a title label and a Picker side by side and forwards its bindable
 * properties to them. Title, TitleColor and TitleSize all go through UpdateTitle. Padding goes to
 * the grid and PickerStyle to the picker. ItemsSource is handed to the inner Picker's ItemsSource.
 * SelectedItem is kept in step in both directions: setting it selects the object in the inner
 * picker, and a change of the picker's index writes back the matching source element. Tapping the
 * cell runs Command with a null parameter when it can execute.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.Controls
{
    class FormPickerCell : ViewCell
    {

        /// <summary>
        /// Title, TitleColor and TitleSize share one handler, so changing any of them rewrites all
        /// three label properties.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(FormPickerCell), default(string), BindingMode.OneWay, propertyChanged: HandleTitleChanged);
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create("TitleColor", typeof(Color), typeof(FormPickerCell), Color.Black, BindingMode.OneWay, propertyChanged: HandleTitleChanged);
        public static readonly BindableProperty TitleSizeProperty = BindableProperty.Create("TitleSize", typeof(double), typeof(FormPickerCell), 16.0, BindingMode.OneWay, propertyChanged: HandleTitleChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(FormTextCell), default(ICommand), BindingMode.OneWay);

        /// <summary>
        /// A later value reaches the cell's grid through its change handler.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(FormTextCell), new Thickness(16, 0), BindingMode.OneWay,
            propertyChanged: HandlePaddingChanged);

        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: "ItemsSource",
            returnType: typeof(IList),
            declaringType: typeof(FormPickerCell),
            defaultValue: default(IList),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnItemsSourceChanged);

        public static BindableProperty SelectedItemProperty = BindableProperty.Create(
            propertyName: "SelectedItem",
            returnType: typeof(object),
            declaringType: typeof(FormPickerCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// A plain field rather than a bindable property, so the display binding is assigned
        /// directly and passed on to the picker in the setter.
        /// </summary>
        private BindingBase _SelectedItemDisplayBinding;

        public static readonly BindableProperty PickerStyleProperty = BindableProperty.Create("PickerStyle", typeof(Style), typeof(FormPickerCell), default(Style), BindingMode.OneWay, propertyChanged: HandlePickerStyleChanged);
        Label TitleLabel;
        Picker TextPicker;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Color TitleColor
        {
            get { return (Color)GetValue(TitleColorProperty); }
            set { SetValue(TitleColorProperty, value); }
        }

        public double TitleSize
        {
            get { return (double)GetValue(TitleSizeProperty); }
            set { SetValue(TitleSizeProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public BindingBase SelectedItemDisplayBinding
        {
            get { return _SelectedItemDisplayBinding; }
            set
            {
                // Assigning the same instance again is ignored, so the picker's ItemDisplayBinding
                // is not reset needlessly.
                if (_SelectedItemDisplayBinding != value)
                {
                    _SelectedItemDisplayBinding = value;
                    HandlePickerDisplayBindingChanged(value);
                }
            }
        }

        public Style PickerStyle
        {
            get { return (Style)GetValue(PickerStyleProperty); }
            set { SetValue(PickerStyleProperty, value); }
        }


        public FormPickerCell()
        {

            // No property has been set yet while the constructor runs, so the grid starts with the
            // default 16,0 padding. Later values arrive through HandlePaddingChanged.
            var mainGrid = new Grid()
            {
                Padding = this.Padding,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin =0
            };
            // Both columns use the default star width, so the title in column 0 and the picker in
            // column 1 each get half the row.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            // Title, TitleColor and TitleSize are still at their defaults here (null, black, 16).
            // The label is refreshed by UpdateTitle when they change.
            TitleLabel = new Label
            {
                Text = Title,
                TextColor = this.TitleColor,
                FontSize = this.TitleSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = 0
            };
            TextPicker = new Picker
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Style = this.PickerStyle,
                Margin = 0
            };
            // Subscribed once for the cell's lifetime. This is the only path by which a user's
            // choice reaches SelectedItem.
            TextPicker.SelectedIndexChanged += OnSelectedIndexChanged;

            mainGrid.Children.Add(TitleLabel, 0, 0);
            mainGrid.Children.Add(TextPicker, 1, 0);

            // The command is always called with null, both for CanExecute and for Execute.
            this.Tapped += (s, e) =>
            {
                if (this.Command != null && this.Command.CanExecute(null))
                {
                    this.Command.Execute(null);
                }

            };
            // View must remain this Grid, because HandlePaddingChanged casts View to Grid.
            this.View = mainGrid;
        }

        void UpdateTitle()
        {
            this.TitleLabel.Text = this.Title;
            this.TitleLabel.TextColor = this.TitleColor;
            this.TitleLabel.FontSize = this.TitleSize;
        }

        void UpdateItemSource(IList NewSource)
        {
            // The inner Picker builds its entries from this list, using ItemDisplayBinding to
            // choose the text shown for each element.
            this.TextPicker.ItemsSource = NewSource;

        }
        static void HandleTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FormPickerCell)bindable).UpdateTitle();
        }

        static void HandlePaddingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Grid)((FormPickerCell)bindable).View).Padding = (Thickness)newValue;
        }


        static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Bindable property changed delegate
            var picker = (FormPickerCell)bindable;
            // The property is typed IList, so the cast only passes the value through. A null value
            // reaches the picker as null.
            picker.UpdateItemSource(newvalue as IList);

        }

        /// <summary>
        /// For example, with a three-element ItemsSource and index 2, SelectedItem becomes
        /// ItemsSource[2], the source object itself rather than its text. An index of -1 stores
        /// null.
        /// </summary>
        void OnSelectedIndexChanged(object sender, System.EventArgs eventArgs)
        {
            if (TextPicker.SelectedIndex < 0 || TextPicker.SelectedIndex > TextPicker.Items.Count - 1)
                SelectedItem = null;
            else
                SelectedItem = TextPicker.ItemsSource[TextPicker.SelectedIndex];
        }

        private void UpdateSelectedItem(object newValue)
        {
            // Selecting the object in the inner picker changes its index, which raises
            // OnSelectedIndexChanged and writes back the same element. Because the value is
            // unchanged, this does not fire OnSelectedItemChanged a second time.
            TextPicker.SelectedItem = newValue;
        }

        private void UpdatePickerStyle()
        {
            TextPicker.Style = PickerStyle;
        }


        static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Bindable property changed delegate
            var picker = (FormPickerCell)bindable;
            picker.UpdateSelectedItem(newvalue);
        }

        private static void HandlePickerStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {

            ((FormPickerCell)bindable).UpdatePickerStyle();
        }

        /// <summary>
        /// Decides which member of each source element the picker shows. It takes effect only
        /// through the SelectedItemDisplayBinding setter.
        /// </summary>
        private void HandlePickerDisplayBindingChanged(BindingBase value)
        {

            this.TextPicker.ItemDisplayBinding = value;
        }

    }
}
