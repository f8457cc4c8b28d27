/*
 * A list cell that shows a thumbnail to the left of three truncated text rows, with an upper-cased
 * hint on the right, all laid out in one three-by-three grid. The thumbnail is an FFImageLoading
 * CachedImage whose source is not bound. Instead, OnBindingContextChanged pushes in the bound view
 * model's ThumbnailUrl each time the context changes, and reapplies ImageSize to the image at the
 * same moment. The label fields and row text properties come from the inherited TripleRowTextCell.
 */
using Valrotra.XamSupport.Controls;
using System;
using Xamarin.Forms;
using FileSearch.App.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Cache;

namespace FileSearch.App.Controls
{
    public class PreviewArchivoImageCell : TripleRowTextCell
    {
        /// <summary>
        /// Neither property has a change handler, so setting one does not update the view by
        /// itself; ImageSize reaches the image only in the constructor and in
        /// OnBindingContextChanged.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(TripleRowImageCell));
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(TripleRowImageCell), 24.0);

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

        protected CachedImage ImageView;

        public PreviewArchivoImageCell()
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

            // Column 0 sizes to the image, column 1 takes the remaining width for the text rows,
            // and column 2 sizes to the hint; all three rows size to their content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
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

            // A null HintText becomes an empty string before upper-casing with the invariant
            // culture, e.g. "pdf" is shown as "PDF".
            HintLabel = new Label()
            {
                Text = (this.HintText ?? "").ToUpperInvariant(),
                FontSize = HintSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 0d,
            };

            // The image sits in its own centered grid, which is placed in the auto-width column
            // and spans all three rows.
            var imageLayout = new Grid() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, };

            // The requested size comes from ImageSize, which at construction still holds its 24.0
            // default. DownsampleToViewSize decodes the bitmap at that view size, and the ellipsis
            // image shows while a thumbnail loads.
            ImageView = new CachedImage
            {
                FadeAnimationEnabled = true,
                DownsampleToViewSize = true,
                HeightRequest = ImageSize,
                WidthRequest = ImageSize,
                LoadingPlaceholder = ImageSource.FromFile("ellipsis.png"),
                Margin = 0d,
                CacheDuration = TimeSpan.Zero,
                CacheType = CacheType.Disk,
            };

            imageLayout.Children.Add(ImageView);

            grid.Children.Add(FirstRowLabel, 1, 0);
            grid.Children.Add(SecondRowLabel, 1, 1);
            grid.Children.Add(ThirdRowLabel, 1, 2);
            grid.Children.Add(HintLabel, 2, 0);
            grid.Children.Add(imageLayout, 0, 0);

            Grid.SetRowSpan(HintLabel, 3);
            Grid.SetRowSpan(imageLayout, 3);

            this.View = grid;
        }

        protected override void OnBindingContextChanged()
        {
            // Clearing the source first keeps a reused cell from showing the previous item's
            // thumbnail, and leaves the image empty when the new context is not a
            // PreviewArchivoItemViewModel.
            ImageView.Source = null;

            var viewModel = BindingContext as PreviewArchivoItemViewModel;
            if (viewModel != null)
            {
                ImageView.Source = viewModel.ThumbnailUrl;
                // The size is reapplied here because ImageSize has no change handler, so a value
                // set after construction only takes effect from this point.
                ImageView.HeightRequest = ImageSize;
                ImageView.WidthRequest = ImageSize;
            }

            base.OnBindingContextChanged();
        }
    }
}
