// Stand-in for Xamarin.Forms.ImagePicker (not served by NuGet here): the device's gallery is the file named by ImagePickerService.PickedFile (set by the screen's `pick file|none`).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.ImagePicker.ImagePickerService))]

namespace Xamarin.Forms.ImagePicker
{
    public interface IImagePickerService
    {
        /// <summary>The chosen picture, or null when the user chose none.</summary>
        Task<ImageSource> PickImageAsync();

        /// <summary>The bytes of the last picture chosen.</summary>
        byte[] ImageBytes { get; }

        ImageSourceUtility ImageSourceUtility { get; }
    }

    public class ImageSourceUtility
    {
        /// <summary>The bytes behind a file or stream ImageSource, as a stream (not re-encoded).</summary>
        public async Task<Stream> ToJpegStreamAsync(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    // A bare name that is no file here is a drawable, as Android resolves it: the head's Resources/drawable, copied beside the app.
                    return new MemoryStream(File.ReadAllBytes(File.Exists(file.File) ? file.File : Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", file.File)));
                case StreamImageSource stream:
                    using (var s = await stream.Stream(CancellationToken.None).ConfigureAwait(false))
                    {
                        var copy = new MemoryStream();
                        await s.CopyToAsync(copy).ConfigureAwait(false);
                        copy.Position = 0;
                        return copy;
                    }
                case null:
                    throw new ArgumentNullException(nameof(source));
                default:
                    throw new NotSupportedException("Cannot read the bytes of " + source.GetType().Name);
            }
        }
    }

    public class ImagePickerService : IImagePickerService
    {
        /// <summary>The file the next pick answers; null means the user cancels the pick.</summary>
        public static string PickedFile { get; set; }

        public byte[] ImageBytes { get; private set; }

        public ImageSourceUtility ImageSourceUtility { get; } = new ImageSourceUtility();

        public Task<ImageSource> PickImageAsync()
        {
            var path = PickedFile;
            if (path == null)
                return Task.FromResult<ImageSource>(null);
            ImageBytes = File.ReadAllBytes(path);
            return Task.FromResult(ImageSource.FromFile(path));
        }
    }
}
