/*
 * Builds a Xamarin.Forms cell whose grid puts an image in a left column spanning three rows, three
 * stacked text rows in a stretching middle column, and an upper-cased hint in a right column. The
 * ImageSource and ImageSize bindable properties both route their changes through UpdateCellImage,
 * which resizes the image column and swaps the image. Tapping the cell runs Command.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valrotra.XamSupport.Controls
{
    public class TripleRowImageCell : TripleRowTextCell
    {
        #region Properties

        /// <summary>
        /// Default is null, so a new cell shows an empty image until a source is bound or set.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create("ImageSource", typeof (ImageSource), typeof (TripleRowImageCell), default(ImageSource),
                propertyChanged: HandleImageSourceProperty);

        /// <summary>
        /// Kept as a field so UpdateCellImage can change the source of the image already in the
        /// grid instead of rebuilding it.
        /// </summary>
        protected Image ImageView;

        public ImageSource ImageSource
        {
            get { return (ImageSource) GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Shares the ImageSource change handler, so resizing also re-applies the source; the
        /// default 24.0 becomes the starting width of the image column.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create("ImageSize", typeof (double), typeof (TripleRowImageCell), 24.0,
                propertyChanged: HandleImageSourceProperty);

        public double ImageSize
        {
            get { return (double) GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }
        #endregion

        #region Public Methods

        public TripleRowImageCell()
        {
            //Create the main Grid
            var mainLayout = new Grid
            {
                Padding = Padding,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0)
            };
            // Column and row def so we have correctly aligned widgets

            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ImageSize) });
            // The image column was just sized from ImageSize; this star column takes all remaining
            // width for the text, and the Auto column that follows only grows to fit the hint.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});

            // Auto rows let each text row take its label's height, and the rows stay flush because
            // RowSpacing is zero.
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            FirstRowLabel = new Label
            {
                Text = this.FirstRowText,
                FontSize = FirstRowTextSize,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = FirstRowTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };

            SecondRowLabel = new Label
            {
                Text = this.SecondRowText,
                FontSize = SecondRowTextSize,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = SecondRowTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };

            ThirdRowLabel = new Label
            {
                Text = this.ThirdRowText,
                FontSize = ThirdRowTextSize,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = ThirdRowTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };

            // A null HintText becomes an empty string before upper-casing, which avoids a null
            // reference here.
            HintLabel = new Label
            {
                Text = ((HintText ?? "").ToUpperInvariant()),
                FontSize = HintSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            ImageView = new Image {Source = ImageSource};

            mainLayout.Children.Add(FirstRowLabel, 1, 0);
            mainLayout.Children.Add(SecondRowLabel, 1, 1);
            mainLayout.Children.Add(ThirdRowLabel, 1, 2);
            mainLayout.Children.Add(HintLabel, 2, 0);
            mainLayout.Children.Add(ImageView, 0, 0);
            // The hint and image each span all three rows, so they sit beside the whole text
            // block.
            Grid.SetRowSpan(HintLabel, 3);
            Grid.SetRowSpan(ImageView, 3);

            // Command runs with a null parameter only when CanExecute(null) is true; with no
            // Command a tap does nothing.
            Tapped += (s, e) => { if(Command!=null) if (Command.CanExecute(null)) Command.Execute(null); };

            // UpdateCellImage casts View to Grid, so View must stay this grid.
            View = mainLayout;
        }

        /// <summary>
        /// Registered as the change callback for both bindable properties, so either change updates
        /// the same column and image.
        /// </summary>
        private static void HandleImageSourceProperty(BindableObject bindable, object oldValue, object newValue)
        {
            ((TripleRowImageCell) bindable).UpdateCellImage();
        }

        /// <summary>
        /// Rewrites the width of column 0 in place; for example, setting ImageSize to 48 widens
        /// that column from 24 to 48 units.
        /// </summary>
        private void UpdateCellImage()
        {
            // Hack, we know the 1st ColumnDefinition is the ImageSize column
            (this.View as Grid).ColumnDefinitions.First().Width = new GridLength(ImageSize);
            // Re-assigned on every call, including size-only changes.
            ImageView.Source = ImageSource;
        }

        #endregion
    }
}
