/*
 * Shows a labelled text-entry row for a table or list, with a title label in the left half and, in
 * the right half, either an editable entry or a read-only label holding the same text. Each
 * bindable property has a static propertyChanged callback that calls the matching Update method to
 * push the new value into the child views. Text flows both ways: setting Text updates both
 * right-hand views, and typing in the entry writes back into Text. The cell's IsEnabled decides
 * which of the two right-hand views is visible.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace FileSearch.App.Controls {
	class FormEntryCell : ViewCell {
		Label TitleLabel;
		Entry TextEntry;
		Label DisabledTextLabel;

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof(string), typeof(FormEntryCell), null, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public string Title {
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public static readonly BindableProperty TitleColorProperty =
			BindableProperty.Create("TitleColor", typeof(Color), typeof(FormEntryCell), Color.Black, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public Color TitleColor {
			get => (Color)GetValue(TitleColorProperty);
			set => SetValue(TitleColorProperty, value);
		}

		public static readonly BindableProperty TitleSizeProperty =
			BindableProperty.Create("TitleSize", typeof(double), typeof(FormEntryCell), 16.0, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public double TitleSize {
			get => (double)GetValue(TitleSizeProperty);
			set => SetValue(TitleSizeProperty, value);
		}

		/// <summary>
		/// Binds two-way by default, so text typed into the entry reaches the bound source through
		/// TextEntry_PropertyChanged.
		/// </summary>
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create("Text", typeof(string), typeof(FormEntryCell), null, BindingMode.TwoWay,
				propertyChanged: HandleTextChanged);

		public string Text {
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public static readonly BindableProperty TextStyleProperty =
			BindableProperty.Create("TextStyle", typeof(Style), typeof(FormEntryCell), null, BindingMode.OneWay,
				propertyChanged: HandleTextStyleChanged);

		public Style TextStyle {
			get => (Style)GetValue(TextStyleProperty);
			set => SetValue(TextStyleProperty, value);
		}

		public static readonly BindableProperty DisabledTextStyleProperty =
			BindableProperty.Create("DisabledTextStyle", typeof(Style), typeof(FormEntryCell), null, BindingMode.OneWay,
				propertyChanged: HandleTextStyleChanged);

		public Style DisabledTextStyle {
			get => (Style)GetValue(DisabledTextStyleProperty);
			set => SetValue(DisabledTextStyleProperty, value);
		}

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof(ICommand), typeof(FormTextCell));

		public ICommand Command {
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public static readonly BindableProperty PaddingProperty =
			BindableProperty.Create("Padding", typeof(Thickness), typeof(FormTextCell), new Thickness(16, 0),
				propertyChanged: HandlePaddingChanged);

		public Thickness Padding {
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		/// <summary>
		/// Child views read the properties while the cell is being built, so they start with the
		/// defaults: null title and text, and a black 16-point title. Values set later arrive
		/// through the change callbacks.
		/// </summary>
		public FormEntryCell() {
			Grid grid;
			View = grid = new Grid {
				Padding = Padding,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Margin = 0
			};

			// Columns with no width given are star-sized, so title and value each take half the
			// row.
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());

			TitleLabel = new Label {
				Text = Title,
				TextColor = TitleColor,
				FontSize = TitleSize,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = 0
			};

			TextEntry = new Entry {
				Text = Text,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Style = TextStyle,
				Margin = 0
			};

			// Sits in the same grid cell as the entry and starts hidden. Only one of the two is
			// shown at a time, chosen by IsEnabled.
			DisabledTextLabel = new Label {
				Text = Text,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				IsVisible = false,
				Style = DisabledTextStyle,
				Margin = 0
			};

			TextEntry.PropertyChanged += TextEntry_PropertyChanged;
			PropertyChanged += FormEntryCell_PropertyChanged;

			grid.Children.Add(TitleLabel, 0, 0);
			grid.Children.Add(TextEntry, 1, 0);
			grid.Children.Add(DisabledTextLabel, 1, 0);

			// A tap runs Command with a null parameter, and only when a command is set and
			// CanExecute(null) returns true.
			Tapped += delegate {
				if(Command != null && Command.CanExecute(null)) {
					Command.Execute(null);
				}
			};
		}

		/// <summary>
		/// Swaps the entry and the read-only label when the cell is enabled or disabled. For
		/// example, IsEnabled false hides the entry and shows DisabledTextLabel with the same text.
		/// </summary>
		void FormEntryCell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(e.PropertyName == "IsEnabled") {
				TextEntry.IsVisible = IsEnabled;
				DisabledTextLabel.IsVisible = !IsEnabled;
			}
		}

		/// <summary>
		/// Copies the user's typing into Text. Setting Text then calls UpdateText, which writes the
		/// same string back into the entry. BindableObject skips propertyChanged for an unchanged
		/// value, so the round trip stops there.
		/// </summary>
		void TextEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(e.PropertyName == "Text") {
				Text = TextEntry.Text;
			}
		}

		void UpdateTitle() {
			TitleLabel.Text = Title;
			TitleLabel.TextColor = TitleColor;
			TitleLabel.FontSize = TitleSize;
		}

		/// <summary>
		/// Writes the value to both right-hand views, so whichever one is visible shows the current
		/// text.
		/// </summary>
		void UpdateText() {
			TextEntry.Text = Text;
			DisabledTextLabel.Text = Text;
		}

		void UpdateTextStyle() {
			TextEntry.Style = TextStyle;
			DisabledTextLabel.Style = DisabledTextStyle;
		}

		/// <summary>
		/// Shared by Title, TitleColor and TitleSize, so a change to any one of them reapplies all
		/// three to TitleLabel.
		/// </summary>
		static void HandleTitleChanged(BindableObject bindable, object oldValue, object newValue) {
			(bindable as FormEntryCell).UpdateTitle();
		}

		static void HandleTextChanged(BindableObject bindable, object oldValue, object newValue) {
			(bindable as FormEntryCell).UpdateText();
		}

		static void HandleTextStyleChanged(BindableObject bindable, object oldValue, object newValue) {
			(bindable as FormEntryCell).UpdateTextStyle();
		}

		/// <summary>
		/// Applies the new padding directly to the root grid built in the constructor.
		/// </summary>
		static void HandlePaddingChanged(BindableObject bindable, object oldValue, object newValue) {
			((bindable as FormEntryCell).View as Grid).Padding = (Thickness)newValue;
		}
	}
}
