/*
 * Lets XAML load an image embedded in this assembly by its manifest resource name. The name is
 * always looked up in the assembly that holds this class.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    /// <summary>
    /// {local:ImageResource SelmeZa.CommonImages.x.png}: an image embedded in this assembly.
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Source yields null, which leaves the image empty rather than throwing.
            if (Source == null)
                return null;
            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
