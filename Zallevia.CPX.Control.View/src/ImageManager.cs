/*
 * Returns a module's picture from its image stream, or a bundled placeholder image when the module
 * has no stream.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zallevia.CPX.Control.View
{
    public static class ImageManager
    {
        public static ImageSource GetImageFromModule(ModuleInstance module)
        {
            if (module.ImageStream != null)
            {
                // The stream is rewound first because BitmapFrame reads from the current position,
                // and an earlier read would leave it at the end.
                module.ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
                return BitmapFrame.Create(module.ImageStream);
            }
            return BitmapFrame.Create(new Uri(@"pack://application:,,,/CPXControlView;Component/Resources/missing.png"));
        }
    }
}
