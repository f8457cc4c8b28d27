/*
 * Shows a read-only two-column row for a table or list, with a title label on the left and a value
 * label on the right, both cut off at the tail when too long. Each bindable property has a
 * propertyChanged callback that reapplies its whole group, title or text, to the matching label.
 * Tapping the cell can run a bound command. Nothing flows back from the labels, so every property
 * binds one way.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace FileSearch.App.Controls {
	class FormTextCell : ViewCell {
		Label TitleLabel;
		Label TextLabel;


		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof(string), typeof(FormTextCell), null, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public string Title {
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public static readonly BindableProperty TitleColorProperty =
			BindableProperty.Create("TitleColor", typeof(Color), typeof(FormTextCell), Color.Black, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public Color TitleColor {
			get => (Color)GetValue(TitleColorProperty);
			set => SetValue(TitleColorProperty, value);
		}

		public static readonly BindableProperty TitleSizeProperty =
			BindableProperty.Create("TitleSize", typeof(double), typeof(FormTextCell), 16.0, BindingMode.OneWay,
				propertyChanged: HandleTitleChanged);

		public double TitleSize {
			get => (double)GetValue(TitleSizeProperty);
			set => SetValue(TitleSizeProperty, value);
		}

		public static readonly BindableProperty TextProperty =
			BindableProperty.Create("Text", typeof(string), typeof(FormTextCell), null, BindingMode.OneWay,
				propertyChanged: HandleTextChanged);

		public string Text {
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public static readonly BindableProperty TextColorProperty =
			BindableProperty.Create("TextColor", typeof(Color), typeof(FormTextCell), Color.Black, BindingMode.OneWay,
				propertyChanged: HandleTextChanged);

		public Color TextColor {
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		/// <summary>
		/// Text, TextColor and TextSize all route to HandleTextChanged, so changing any one of them
		/// reapplies all three to TextLabel.
		/// </summary>
		public static readonly BindableProperty TextSizeProperty =
			BindableProperty.Create("TextSize", typeof(double), typeof(FormTextCell), 16.0, BindingMode.OneWay,
				propertyChanged: HandleTextChanged);

		public double TextSize {
			get => (double)GetValue(TextSizeProperty);
			set => SetValue(TextSizeProperty, value);
		}

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof(ICommand), typeof(FormTextCell));

		public ICommand Command {
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		/// <summary>
		/// The default insets are 16 horizontally and 8 vertically.
		/// </summary>
		public static readonly BindableProperty PaddingProperty =
			BindableProperty.Create("Padding", typeof(Thickness), typeof(FormTextCell), new Thickness(16, 8),
				propertyChanged: HandlePaddingChanged);

		public Thickness Padding {
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		/// <summary>
		/// The labels are built from the property values at construction, which are still the
		/// defaults. Values set later reach the labels through the change callbacks.
		/// </summary>
		public FormTextCell() {
			Grid grid;
			View = grid = new Grid {
				Padding = Padding,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Margin = 0
			};

			// Two star-sized columns split the width equally between title and text.
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());

			TitleLabel = new Label {
				Text = Title,
				TextColor = TitleColor,
				FontSize = TitleSize,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = 0
			};

			TextLabel = new Label {
				Text = Text,
				TextColor = TextColor,
				FontSize = TextSize,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = 0
			};

			grid.Children.Add(TitleLabel, 0, 0);
			grid.Children.Add(TextLabel, 1, 0);
			
			// Runs Command with a null parameter on tap, but only if a command is set and
			// CanExecute(null) returns true.
			Tapped += delegate {
				if(Command != null && Command.CanExecute(null)) {
					Command.Execute(null);
				}
			};
		}

		void UpdateTitle() {
			TitleLabel.Text = Title;
			TitleLabel.TextColor = TitleColor;
			TitleLabel.FontSize = TitleSize;
		}

		void UpdateText() {
			TextLabel.Text = Text;
			TextLabel.TextColor = TextColor;
			TextLabel.FontSize = TextSize;
		}

		static void HandleTitleChanged(BindableObject bindable, object oldValue, object newValue) {
			(bindable as FormTextCell).UpdateTitle();
		}

		static void HandleTextChanged(BindableObject bindable, object oldValue, object newValue) {
			(bindable as FormTextCell).UpdateText();
		}

		/// <summary>
		/// Replaces the root grid's padding with the new Thickness.
		/// </summary>
		static void HandlePaddingChanged(BindableObject bindable, object oldValue, object newValue) {
			((bindable as FormTextCell).View as Grid).Padding = (Thickness)newValue;
		}
	}
}
