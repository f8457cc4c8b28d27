// Stand-in for the Xam.Plugin.Media package, which is not served here: only the members FileSearch calls.
namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        public int CompressionQuality { get; set; }

        public bool SaveToAlbum { get; set; }

        public bool AllowCropping { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }
}
