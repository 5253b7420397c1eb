using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaRen.Extension
{
    /// <summary>
    /// XAML markup for an image embedded in the app's assembly:
    /// {ShareEx:ImageResource Source=App.Assets.Images.x.png}, or with the name alone.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Source))
                return null;

            // The app's assembly holds the images; before an Application exists, the loaded
            // assembly that holds the resource is taken.
            Assembly assembly = Application.Current?.GetType().Assembly;
            if (assembly == null || assembly.GetManifestResourceInfo(Source) == null)
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceInfo(Source) != null) ?? assembly;
            return ImageSource.FromResource(Source, assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
