/*
 * Renders a one- to three-character string as a transparent 32-by-32 icon. It tries smaller font
 * sizes until the measured text fits a 42-pixel box, then centers the text and draws it. Only the
 * family and style of the given font are used, never its size.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SoraV2Utils_Agent
{
    class DynamicIcon
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        public static Icon CreateIcon(string text, Color textColor, Font font)
        {
            // Null, empty or four-plus-character text throws before any drawing happens.
            if (string.IsNullOrEmpty(text) || text.Length > 3)
            {
                throw new ArgumentException("Text must be between 1 and 3 characters long.", nameof(text));
            }

            using (Bitmap bitmap = new Bitmap(32, 32))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Clear the bitmap to ensure transparency
                graphics.Clear(Color.Transparent);
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Try decreasing font sizes until the text fits within 42x42 pixels
                float fontSize = 48;
                SizeF textSize;
                Font adjustedFont = null;

                // The size drops before the first measurement, so 47 is the largest size tried.
                // The loop stops at the first size that fits or at size 1.
                do
                {
                    fontSize--;
                    adjustedFont?.Dispose();
                    adjustedFont = new Font(font.FontFamily, fontSize, font.Style);
                    textSize = graphics.MeasureString(text, adjustedFont);
                } while ((textSize.Width > 42 || textSize.Height > 42) && fontSize > 1);

                // If the text exceeds the specified size even with the minimum font size, scale it down manually
                if (textSize.Width > 42 || textSize.Height > 42)
                {
                    // This is reached only when even size 1 overflowed, and 1 divided by 1.25
                    // gives 0.8.
                    float scaleFactor = 1.25f;

                    // Reduce the font size once more by the scale factor
                    fontSize /= scaleFactor;
                    adjustedFont.Dispose();
                    adjustedFont = new Font(font.FontFamily, fontSize, font.Style);
                    textSize = graphics.MeasureString(text, adjustedFont);
                }

                // Calculate the position to center the text
                float x = (32 - textSize.Width) / 2;
                float y = (32 - textSize.Height) / 2;

                // Draw the text onto the bitmap
                using (adjustedFont)
                using (SolidBrush brush = new SolidBrush(textColor))
                {
                    graphics.DrawString(text, adjustedFont, brush, x, y);
                }

                // Create an icon from the bitmap. The copy owns its handle, so the handle that
                // GetHicon made is destroyed; that call exists only on Windows.
                IntPtr handle = bitmap.GetHicon();
                Icon icon = (Icon)Icon.FromHandle(handle).Clone();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    DestroyIcon(handle);
                }
                return icon;
            }
        }

    }
}
