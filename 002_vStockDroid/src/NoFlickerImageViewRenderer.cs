/*
 * Replaces the renderer for every Xamarin.Forms Image with one that owns its ImageView and sets
 * the bitmap itself. On a new element it creates the view and loads the current source. On a
 * Source change it loads the new bitmap without passing the change to the base renderer, unless
 * the element or its source is null. TryUpdateBitmap brackets each load with the image
 * controller's loading flag and applies the result with CenterCrop scaling. AndroidImageHelper
 * picks a loader by source type and returns the decoded bitmap, or null for types it does not
 * handle.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using vStock.Droid;

[assembly: ExportRenderer(typeof(Image), typeof(NoFlickerImageViewRenderer))]
namespace vStock.Droid
{
    public class NoFlickerImageViewRenderer : ImageRenderer
    {
        protected override async void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var img = new ImageView(Context);
                SetNativeControl(img);
                if (Element != null)
                {
                    await TryUpdateBitmap();
                }
            }
        }

        protected override async void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
				// Only Source changes take the custom path; every other property goes to the base
				// renderer as usual.
				if (e.PropertyName == Image.SourceProperty.PropertyName)
				{
					if (Element == null || Element.Source == null)
					{
						base.OnElementPropertyChanged(sender, e);
						return;
					}
					await TryUpdateBitmap();
				}
				else
				{
					base.OnElementPropertyChanged(sender, e);
				}
			}
            catch(Exception ex)
            {

            }
        }

        private async System.Threading.Tasks.Task TryUpdateBitmap()
        {
            try
            {
                ((IImageController)Element)?.SetIsLoading(true);
				//Load the bitmap and set it after it is done loading, unless the source changed meanwhile
				ImageSource source = Element.Source;
				Bitmap bitmap = await AndroidImageHelper.GetBitmapFromImageSourceAsync(source, this.Context);
				// When a newer source arrives during the await, its own property change starts
				// another load, so this stale bitmap is dropped instead of overwriting it.
				if (source != Element?.Source)
					return;
				Control.SetScaleType(ImageView.ScaleType.CenterCrop);
				Control.SetImageBitmap(bitmap);
			}
            catch (Exception ex)
            {

            }
            finally
            {
                ((IImageController)Element)?.SetIsLoading(false);
            }
        }
    }
    class AndroidImageHelper
    {
        //This will get the correct handler for the source type 
        private static IImageSourceHandler GetHandler(ImageSource source)
        {
            // Only Uri, file and stream sources get a handler; any other ImageSource type yields
            // null.
            IImageSourceHandler returnValue = null;
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }
            return returnValue;
        }

        public static async System.Threading.Tasks.Task<Bitmap> GetBitmapFromImageSourceAsync(ImageSource source, Android.Content.Context context)
        {
            // A null source matches none of the type checks either, so it also comes back as a
            // null bitmap.
            IImageSourceHandler handler = GetHandler(source);
            Bitmap returnValue = null;
            if (handler == null)
                return returnValue;
            returnValue = await handler.LoadImageAsync(source, context);
            return returnValue;
        }
    }
}
