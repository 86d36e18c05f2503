// Stand-in for XLabs.Forms, XLabs.Ioc and XLabs.Platform (not served by NuGet here): the two controls, the resolver and the media-picker types the app names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>A round-clipped Image; the text screen shows it as an Image.</summary>
    public class CircleImage : Image
    {
    }

    public class ExtendedLabel : Label
    {
    }
}

namespace XLabs.Forms.Services
{
    // SelectWayPage imports this namespace; nothing in it is called.
    internal static class NamespaceAnchor
    {
    }
}

namespace XLabs.Ioc
{
    /// <summary>Resolves services from what the platform registered.</summary>
    public static class Resolver
    {
        static readonly Dictionary<Type, object> registry = new Dictionary<Type, object>();

        /// <summary>Registers the instance that Resolve&lt;T&gt;() answers (called by the platform head).</summary>
        public static void Register<T>(T instance) where T : class
        {
            lock (registry)
                registry[typeof(T)] = instance;
        }

        public static T Resolve<T>() where T : class
        {
            lock (registry)
            {
                if (registry.TryGetValue(typeof(T), out var found))
                    return (T)found;
            }
            throw new InvalidOperationException($"XLabs Resolver: nothing registered for {typeof(T).FullName}");
        }
    }
}

namespace XLabs.Platform.Device
{
    using XLabs.Platform.Services.Media;

    public interface IDevice
    {
        IMediaPicker MediaPicker { get; }
    }
}

namespace XLabs.Platform.Services.Media
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class CameraMediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public int? MaxPixelDimension { get; set; }
    }

    /// <summary>A taken or chosen picture; each read of Source opens a new stream.</summary>
    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream Source => streamGetter();
    }

    public interface IMediaPicker
    {
        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);
    }
}
