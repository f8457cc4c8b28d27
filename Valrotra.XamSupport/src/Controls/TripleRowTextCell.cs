/*
 * Builds a three-row text cell on a two-column grid and keeps its labels in step with bindable
 * properties. The constructor reads the properties' current values, which are still their
 * defaults, into four new labels, places them and sets View. After that, each property's
 * propertyChanged callback writes the new value into the matching label field, and Padding goes
 * into whatever Layout View holds. Because the labels are protected fields, the callbacks update
 * whichever labels a subclass assigned last. The Tapped handler runs Command only while View is
 * still the grid built here.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Controls
{
    /// <summary>
    /// List cell with three rows of text and a hint on the right, shown in upper case. Each row
    /// has its own text, size and colour. Tapping the cell runs Command with a null parameter
    /// when CanExecute(null) allows it.
    /// </summary>
    /// <remarks>
    /// Subclasses may build their own layout in their constructor: they create the four labels
    /// (the properties below keep updating whichever labels are current), set View, and handle
    /// the tap themselves.
    /// </remarks>
    public class TripleRowTextCell : ViewCell
    {
        #region Properties

        /// <summary>
        /// The default is null. The callback copies each new value into FirstRowLabel.Text
        /// unchanged, with no case change, unlike the hint.
        /// </summary>
        public static readonly BindableProperty FirstRowTextProperty =
            BindableProperty.Create("FirstRowText", typeof(string), typeof(TripleRowTextCell), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).FirstRowLabel.Text = (string)newValue);

        public string FirstRowText
        {
            get { return (string)GetValue(FirstRowTextProperty); }
            set { SetValue(FirstRowTextProperty, value); }
        }

        /// <summary>
        /// The default of 16.0 makes the first row larger than the other two rows, which default to
        /// 14.0. The callback writes each new size into FirstRowLabel.FontSize.
        /// </summary>
        public static readonly BindableProperty FirstRowTextSizeProperty =
            BindableProperty.Create("FirstRowTextSize", typeof(double), typeof(TripleRowTextCell), 16.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).FirstRowLabel.FontSize = (double)newValue);

        public double FirstRowTextSize
        {
            get { return (double)GetValue(FirstRowTextSizeProperty); }
            set { SetValue(FirstRowTextSizeProperty, value); }
        }

        /// <summary>
        /// Color.Default leaves the label at the platform's default text colour until a colour is
        /// set.
        /// </summary>
        public static readonly BindableProperty FirstRowTextColorProperty =
            BindableProperty.Create("FirstRowTextColor", typeof(Color), typeof(TripleRowTextCell), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).FirstRowLabel.TextColor = (Color)newValue);

        public Color FirstRowTextColor
        {
            get { return (Color)GetValue(FirstRowTextColorProperty); }
            set { SetValue(FirstRowTextColorProperty, value); }
        }

        /// <summary>
        /// This works like the first row's text and writes into SecondRowLabel.Text.
        /// </summary>
        public static readonly BindableProperty SecondRowTextProperty =
            BindableProperty.Create("SecondRowText", typeof(string), typeof(TripleRowTextCell), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).SecondRowLabel.Text = (string)newValue);

        public string SecondRowText
        {
            get { return (string)GetValue(SecondRowTextProperty); }
            set { SetValue(SecondRowTextProperty, value); }
        }

        /// <summary>
        /// The default is 14.0, the same as the third row's.
        /// </summary>
        public static readonly BindableProperty SecondRowTextSizeProperty =
            BindableProperty.Create("SecondRowTextSize", typeof(double), typeof(TripleRowTextCell), 14.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).SecondRowLabel.FontSize = (double)newValue);

        public double SecondRowTextSize
        {
            get { return (double)GetValue(SecondRowTextSizeProperty); }
            set { SetValue(SecondRowTextSizeProperty, value); }
        }

        public static readonly BindableProperty SecondRowTextColorProperty =
            BindableProperty.Create("SecondRowTextColor", typeof(Color), typeof(TripleRowTextCell), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).SecondRowLabel.TextColor = (Color)newValue);

        public Color SecondRowTextColor
        {
            get { return (Color)GetValue(SecondRowTextColorProperty); }
            set { SetValue(SecondRowTextColorProperty, value); }
        }

        /// <summary>
        /// This works like the first row's text and writes into ThirdRowLabel.Text.
        /// </summary>
        public static readonly BindableProperty ThirdRowTextProperty =
            BindableProperty.Create("ThirdRowText", typeof(string), typeof(TripleRowTextCell), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).ThirdRowLabel.Text = (string)newValue);

        public string ThirdRowText
        {
            get { return (string)GetValue(ThirdRowTextProperty); }
            set { SetValue(ThirdRowTextProperty, value); }
        }

        public static readonly BindableProperty ThirdRowTextSizeProperty =
            BindableProperty.Create("ThirdRowTextSize", typeof(double), typeof(TripleRowTextCell), 14.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).ThirdRowLabel.FontSize = (double)newValue);

        public double ThirdRowTextSize
        {
            get { return (double)GetValue(ThirdRowTextSizeProperty); }
            set { SetValue(ThirdRowTextSizeProperty, value); }
        }

        public static readonly BindableProperty ThirdRowTextColorProperty =
            BindableProperty.Create("ThirdRowTextColor", typeof(Color), typeof(TripleRowTextCell), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).ThirdRowLabel.TextColor = (Color)newValue);

        public Color ThirdRowTextColor
        {
            get { return (Color)GetValue(ThirdRowTextColorProperty); }
            set { SetValue(ThirdRowTextColorProperty, value); }
        }

        /// <summary>
        /// Unlike the rows, the hint is upper-cased with the invariant culture. Null is turned into
        /// an empty string first, so ToUpperInvariant is never called on null. For example, "next"
        /// shows as "NEXT".
        /// </summary>
        public static readonly BindableProperty HintTextProperty =
            BindableProperty.Create("HintText", typeof(string), typeof(TripleRowTextCell), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).HintLabel.Text = ((string)newValue ?? "").ToUpperInvariant());

        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        public static readonly BindableProperty HintColorProperty =
            BindableProperty.Create("HintColor", typeof(Color), typeof(TripleRowTextCell), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).HintLabel.TextColor = (Color)newValue);

        public Color HintColor
        {
            get { return (Color)GetValue(HintColorProperty); }
            set { SetValue(HintColorProperty, value); }
        }

        /// <summary>
        /// The default of 12.0 is the smallest size in the cell.
        /// </summary>
        public static readonly BindableProperty HintSizeProperty =
            BindableProperty.Create("HintSize", typeof(double), typeof(TripleRowTextCell), 12.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TripleRowTextCell)bindable).HintLabel.FontSize = (double)newValue);

        public double HintSize
        {
            get { return (double)GetValue(HintSizeProperty); }
            set { SetValue(HintSizeProperty, value); }
        }

        /// <summary>
        /// Padding of the cell's layout.
        /// </summary>
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create("Padding", typeof(Thickness), typeof(TripleRowTextCell), new Thickness(16, 8),
                propertyChanged: HandlePaddingProperty);

        /// <summary>
        /// Thickness(16, 8) means 16 on the left and right and 8 on the top and bottom.
        /// </summary>
        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// There is no propertyChanged callback, because the tap handler reads Command at tap time.
        /// A command bound after construction still runs.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(TripleRowTextCell), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// These fields are protected and not readonly, so a subclass can replace them. The
        /// property callbacks write to whatever the fields hold when they run.
        /// </summary>
        protected Label FirstRowLabel;
        protected Label SecondRowLabel;
        protected Label ThirdRowLabel;
        protected Label HintLabel;

        #endregion

        #region Public Methods

        public TripleRowTextCell()
        {
            // Padding is read before any value can be set, so the grid starts with the default
            // Thickness(16, 8). Later changes arrive through HandlePaddingProperty.
            var mainLayout = new Grid
            {
                Padding = Padding,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0)
            };

            // The text takes the width the hint leaves.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Auto sizes the hint column to the hint label's own width.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // There are three Auto rows, one per text label, and each is as tall as its label's
            // text at its font size.
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The properties still hold their defaults here, so the labels start with null text,
            // sizes 16, 14 and 14, and the default colour.
            FirstRowLabel = CreateRowLabel(FirstRowText, FirstRowTextSize, FirstRowTextColor);
            SecondRowLabel = CreateRowLabel(SecondRowText, SecondRowTextSize, SecondRowTextColor);
            ThirdRowLabel = CreateRowLabel(ThirdRowText, ThirdRowTextSize, ThirdRowTextColor);

            // The hint repeats the HintText callback's null handling and upper-casing, so its
            // first text matches how later updates look.
            HintLabel = new Label
            {
                Text = (HintText ?? "").ToUpperInvariant(),
                FontSize = HintSize,
                TextColor = HintColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            mainLayout.Children.Add(FirstRowLabel, 0, 0);
            mainLayout.Children.Add(SecondRowLabel, 0, 1);
            mainLayout.Children.Add(ThirdRowLabel, 0, 2);
            // The hint sits in column 1 of row 0 and spans all three rows, so it is centred
            // vertically against the whole text block.
            mainLayout.Children.Add(HintLabel, 1, 0);
            Grid.SetRowSpan(HintLabel, 3);

            // Only for this layout: a subclass that sets its own View handles the tap itself, so
            // the command does not run twice.
            Tapped += (s, e) =>
            {
                if (View == mainLayout && Command != null && Command.CanExecute(null))
                    Command.Execute(null);
            };

            // View is set last, once the grid is complete. From here on HandlePaddingProperty
            // finds the grid through View.
            View = mainLayout;
        }

        #endregion

        /// <summary>
        /// All three rows share this label: it is left-aligned, fills the cell width, and its text
        /// is cut off at the end when it does not fit.
        /// </summary>
        private static Label CreateRowLabel(string text, double size, Color color)
        {
            return new Label
            {
                Text = text,
                FontSize = size,
                TextColor = color,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };
        }

        private static void HandlePaddingProperty(BindableObject bindable, object oldValue, object newValue)
        {
            // View is cast with as, so a subclass whose View is not a Layout keeps its own padding
            // and no exception is thrown. A View that is any Layout gets the padding, even if it
            // is not the grid built here.
            var layout = ((TripleRowTextCell)bindable).View as Layout;
            if (layout != null)
                layout.Padding = (Thickness)newValue;
        }
    }
}
