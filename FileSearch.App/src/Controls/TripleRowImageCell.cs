/*
 * A list cell that shows an image in a fixed-width left column, three truncated text rows in the
 * middle and an upper-cased hint on the right. The image and the width of its column follow the
 * ImageSource and ImageSize bindable properties. Both properties share one change handler, which
 * copies the source into the Image and resizes the first column. Tapping the cell runs the
 * inherited Command when it can execute.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Valrotra.XamSupport.Controls;

namespace FileSearch.App.Controls
{
    public class TripleRowImageCell : TripleRowTextCell
    {
        /// <summary>
        /// The shared callback runs only when a value is set, not for the defaults, which is why
        /// the constructor applies the default width itself.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(TripleRowImageCell), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleImageSourceProperty);
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(TripleRowImageCell), 24.0, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleImageSourceProperty);

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageSize
        {
            get { return (double)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        protected Image ImageView;

        public TripleRowImageCell() : base()
        {
            var grid = new Grid()
            {
                Padding = this.Padding,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 4,
                Margin = 0d,
            };

            // The image column starts as a fixed width equal to ImageSize, which is 24.0 at this
            // point. UpdateCellImage replaces that width later, e.g. setting ImageSize to 40 makes
            // the column 40 units wide.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ImageSize) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            FirstRowLabel = new Label()
            {
                Text = this.FirstRowText,
                FontSize = this.FirstRowTextSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = this.FirstRowTextColor,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = 0d,
            };

            SecondRowLabel = new Label()
            {
                Text = this.SecondRowText,
                FontSize = this.SecondRowTextSize,
                TextColor = this.SecondRowTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = 0d,
            };

            ThirdRowLabel = new Label()
            {
                Text = this.ThirdRowText,
                FontSize = this.ThirdRowTextSize,
                TextColor = this.ThirdRowTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = 0d,
            };

            HintLabel = new Label()
            {
                Text = (this.HintText ?? "").ToUpperInvariant(),
                FontSize = HintSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 0d,
            };

            // At construction ImageSource still holds its null default, so a picture appears only
            // once UpdateCellImage assigns a set value.
            ImageView = new Image()
            {
                Source = this.ImageSource
            };

            grid.Children.Add(FirstRowLabel, 1, 0);
            grid.Children.Add(SecondRowLabel, 1, 1);
            grid.Children.Add(ThirdRowLabel, 1, 2);
            grid.Children.Add(HintLabel, 2, 0);
            grid.Children.Add(ImageView, 0, 0);

            Grid.SetRowSpan(HintLabel, 3);
            // The image and the hint span all three text rows.
            Grid.SetRowSpan(ImageView, 3);

            // Both CanExecute and Execute receive null as the parameter; with no command set, a
            // tap does nothing.
            this.Tapped += (s, e) =>
            {
                if (Command != null && Command.CanExecute(null))
                {
                    Command.Execute(null);
                }
            };

            this.View = grid;
        }

        /// <summary>
        /// One handler serves both properties, so changing either one refreshes both the image
        /// source and the column width.
        /// </summary>
        private static void HandleImageSourceProperty(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TripleRowImageCell).UpdateCellImage();
        }

        /// <summary>
        /// Relies on View still being the Grid built in the constructor, with the image column
        /// first. ImageSize changes only that column's width, since the Image itself gets no size
        /// request.
        /// </summary>
        private void UpdateCellImage()
        {
            var grid = this.View as Grid;
            ImageView.Source = ImageSource;
            grid.ColumnDefinitions.First().Width = new GridLength(ImageSize);
        }
    }
}
