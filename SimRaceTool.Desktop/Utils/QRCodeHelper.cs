/*
 * Renders text as a QR code with QRCoder at error correction level Q, then turns the
 * System.Drawing bitmap into a frozen WPF BitmapImage through an in-memory PNG.
 */
using QRCoder;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace SimRaceTool.Desktop.Utils
{
    public static class QRCodeHelper
    {
        public static BitmapImage GenerateQRCode(string content)
        {
            // Each module is drawn 20 pixels square, black on white, and the final false leaves
            // out the quiet-zone border.
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            using (QRCode qrCode = new QRCode(qrGenerator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q)))
            using (Bitmap qrCodeImage = qrCode.GetGraphic(20, Color.Black, Color.White, false))
            {
                return ConvertBitmapToBitmapImage(qrCodeImage);
            }
        }

        private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                memoryStream.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad decodes the whole image during EndInit, so the BitmapImage no longer
                // needs the stream disposed by the using block. Freeze lets it be used from other
                // threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }
    }
}
