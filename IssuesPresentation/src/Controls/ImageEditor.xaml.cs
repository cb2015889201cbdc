using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IssuesPresentation.Controls
{
    /// <summary>
    /// A modal editor that lets the user draw markup over an image
    /// </summary>
    public partial class ImageEditor : Window
    {
        public ImageEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image for markup
        /// </summary>
        /// <returns>The marked-up image as PNG, or null when the user cancelled</returns>
        public static byte[] EditImage(BitmapSource image)
        {
            var editor = new ImageEditor();
            editor.Markup.Width = image.PixelWidth;
            editor.Markup.Height = image.PixelHeight;
            editor.Markup.Background = new ImageBrush(image);
            if (editor.ShowDialog() != true)
                return null;

            // The canvas is drawn through a brush so that its place in the window does not shift the picture.
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(new VisualBrush(editor.Markup), null, new Rect(0, 0, image.PixelWidth, image.PixelHeight));
            var bitmap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
