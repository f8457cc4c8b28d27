// Stand-in for the Xamarin.FFImageLoading.Forms package, which is not served here: CachedImage as a
// plain Xamarin.Forms Image with the properties FileSearch sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Shows its Source as an Image does. The loading and caching settings and the
    /// transformations are kept but change nothing.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(IList<ITransformation>), typeof(CachedImage));

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty CacheDurationProperty =
            BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));

        public static readonly BindableProperty CacheTypeProperty =
            BindableProperty.Create(nameof(CacheType), typeof(CacheType?), typeof(CachedImage));

        public IList<ITransformation> Transformations
        {
            get { return (IList<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public bool FadeAnimationEnabled
        {
            get { return (bool)GetValue(FadeAnimationEnabledProperty); }
            set { SetValue(FadeAnimationEnabledProperty, value); }
        }

        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        public TimeSpan? CacheDuration
        {
            get { return (TimeSpan?)GetValue(CacheDurationProperty); }
            set { SetValue(CacheDurationProperty, value); }
        }

        public CacheType? CacheType
        {
            get { return (CacheType?)GetValue(CacheTypeProperty); }
            set { SetValue(CacheTypeProperty, value); }
        }

        /// <summary>
        /// The bytes of the picture the Source points to: the file of a FileImageSource or the
        /// stream of a StreamImageSource, as they are (the photos FileSearch shows are JPEG).
        /// Quality, size and transformations are not applied. Null for any other source.
        /// </summary>
        public async Task<byte[]> GetImageAsJpgAsync(int quality = 90, int desiredWidth = 0, int desiredHeight = 0)
        {
            if (Source is FileImageSource fileSource)
            {
                return File.ReadAllBytes(fileSource.File);
            }

            if (Source is StreamImageSource streamSource)
            {
                using (Stream stream = await streamSource.Stream(CancellationToken.None))
                using (MemoryStream memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    return memory.ToArray();
                }
            }

            return null;
        }
    }
}
