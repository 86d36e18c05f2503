/*
 * Takes a photo or picks one from the gallery through the XLabs media picker resolved from the IoC
 * Resolver. The result is exposed in the public imageSource field for Xamarin.Forms images. Both
 * methods ask for the front camera and cap width and height at 400. TakePicture's continuation
 * runs on the scheduler taken from the synchronization context current at construction, which must
 * exist. SelectPicture returns nothing and reports its result only through imageSource.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;

namespace DorteFen.Utils
{
    public class CameraUtil
    {
        //图片资源
        public ImageSource imageSource;

        //获得当前的任务栈
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        /// <summary>
        /// 启动拍照模式
        /// </summary>
        /// <returns></returns>
        public async Task<MediaFile> TakePicture()
        {
            //针对前置摄像机的设置
            var mediaStorageOptions = new CameraMediaStorageOptions
            {
                DefaultCamera = CameraDevice.Front,
                MaxPixelDimension = 400 //宽度和高度不超过400
            };

            //拍摄该照片
            return await Resolver.Resolve<IDevice>().MediaPicker.TakePhotoAsync(mediaStorageOptions)
                    .ContinueWith(t =>
                    {
                        // On a fault or a cancellation nothing is stored and control reaches the
                        // final return null, so callers of TakePicture must check for null.
                        if (t.IsFaulted)
                        {
                            string Status = t.Exception.InnerException.ToString();
                        }
                        else if (t.IsCanceled)
                        {
                            string Status = "Canceled";
                        }
                        else
                        {
                            //若拍摄成功
                            var mediaFile = t.Result;
                            // The stream factory reads mediaFile.Source each time the image loads.
                            // imageSource is replaced only when the photo succeeds.
                            imageSource = ImageSource.FromStream(() => mediaFile.Source);
                            return mediaFile;
                        }
                        return null;
                    }, _scheduler);
        }

        /// <summary>
        /// 从系统图中取出一张
        /// </summary>
        /// <returns></returns>
        public async Task SelectPicture()
        {
            //打开系统默认图库
            var mediaPicker = Resolver.Resolve<IDevice>().MediaPicker;

            // Any exception raised while selecting is caught and dropped, so callers can tell
            // success from failure only by checking whether imageSource changed.
            try
            {
                //针对选择的照片的设置
                var mediaStorageOptions = new CameraMediaStorageOptions
                {
                    DefaultCamera = CameraDevice.Front,
                    MaxPixelDimension = 400 //宽度和高度不超过400
                };

                //设置对应的资源
                var mediaFile = await mediaPicker.SelectPhotoAsync(mediaStorageOptions);

                imageSource = ImageSource.FromStream(() => mediaFile.Source);
            }
            catch (Exception)
            {
            }
        }
    }
}
