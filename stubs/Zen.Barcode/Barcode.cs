/*
 * Stand-in for the Zen.Barcode QR drawing members the program calls. The QR code itself is
 * encoded and drawn by ZXing.Net.
 */
using System.Collections.Generic;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace Zen.Barcode
{
    public enum QrErrorCorrection { L, M, Q, H }

    public enum QrEncodeMode { Byte, AlphaNumeric, Numeric }

    public class BarcodeMetricsQr
    {
        public QrErrorCorrection ErrorCorrection { get; set; } = QrErrorCorrection.M;
        public QrEncodeMode EncodeMode { get; set; } = QrEncodeMode.Byte;
        public int Scale { get; set; } = 1;
    }

    public class CodeQrBarcodeDraw
    {
        public Image Draw(string text, BarcodeMetricsQr metrics)
        {
            var levels = new Dictionary<QrErrorCorrection, ErrorCorrectionLevel>
            {
                { QrErrorCorrection.L, ErrorCorrectionLevel.L }, { QrErrorCorrection.M, ErrorCorrectionLevel.M },
                { QrErrorCorrection.Q, ErrorCorrectionLevel.Q }, { QrErrorCorrection.H, ErrorCorrectionLevel.H }
            };
            BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0,
                new Dictionary<EncodeHintType, object> { { EncodeHintType.ERROR_CORRECTION, levels[metrics.ErrorCorrection] } });
            var image = new Bitmap(matrix.Width * metrics.Scale, matrix.Height * metrics.Scale);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y])
                            graphics.FillRectangle(Brushes.Black, x * metrics.Scale, y * metrics.Scale, metrics.Scale, metrics.Scale);
            }
            return image;
        }
    }

    public static class BarcodeDrawFactory
    {
        public static CodeQrBarcodeDraw CodeQr { get; } = new CodeQrBarcodeDraw();
    }
}
