/*
 * Captures a screen area as a WPF BitmapSource, draws the visible mouse cursor into it, and scales
 * large captures down to fit within 1920x1080. setDpiFactor reads the system DPI and stores width
 * and height factors in static fields. CopyScreen and determinateResoltion both multiply WPF's
 * device-independent primary screen size by these factors to get physical pixels. setDpiFactor
 * should run before the first capture: until then both factors stay 1, and high-DPI screens are
 * measured too small. The GDI bitmap handed to WPF is converted and then freed inside CopyScreen,
 * so callers receive only a BitmapSource.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using VellaLix.Utils.Common;

namespace VellaLix.Module.CTX
{
    class ScreenCapture
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScreenCapture).Name);

        /// <summary>
        /// This is the target box for downscaling in determinateResoltion. The product of the two
        /// values, 2073600, is also the pixel count at or below which no resizing happens.
        /// </summary>
        private const int DEFAULT_WIDTH = 1920;
        private const int DEFAULT_HEIGHT = 1080;

        /// <summary>
        /// Physical pixels per device-independent unit, computed as dpi / 96. These are written
        /// only by setDpiFactor and read by every capture.
        /// </summary>
        private static double thisDpiWidthFactor = 1;
        private static double thisDpiHeightFactor = 1;

        /// <summary>
        /// dpi size struct
        /// </summary>
        private class BitmapResolution 
        {
            private int width;
            private int height;

            public int Width { get => width; set => width = value; }
            public int Height { get => height; set => height = value; }
        }

        /// <summary>
        /// get window dpi
        /// </summary>
        public static void setDpiFactor()
        {
            // The DPI values come from non-public static properties of SystemParameters, found by
            // reflection. If a property is not found, GetProperty returns null and the GetValue
            // call below throws.
            PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            int dpiX = (Int32)dpiXProperty.GetValue(null, null);
            int dpiY = (Int32)dpiYProperty.GetValue(null, null);

            // Example: 144 dpi gives 144 / 96 = 1.5, so a primary screen 1280 units wide is
            // treated as 1920 pixels.
            thisDpiWidthFactor = (dpiX * 1.0) / 96;
            thisDpiHeightFactor = (dpiY * 1.0) / 96;

            log.Info("windows dpi factor is " + thisDpiWidthFactor + " " + thisDpiHeightFactor);
        }

        /// <summary>
        /// capture screen by pointed area
        /// </summary>
        /// <param name="rect">thre capture area</param>
        /// <returns></returns>
        public static BitmapSource CopyScreen(System.Drawing.Rectangle rect)
        {
            // A zero width or height in rect means the full primary screen size in physical pixels
            // for that axis. Nonzero values are used as given, in pixels.
            double captureWidth = rect.Width;
            double captureHeight = rect.Height;

            if (rect.Width == 0)
            {
                captureWidth = thisDpiWidthFactor * SystemParameters.PrimaryScreenWidth;
            }

            if (rect.Height == 0)
            {
                captureHeight = thisDpiHeightFactor * SystemParameters.PrimaryScreenHeight;
            }

            User32.CURSORINFO cursorInfo = new User32.CURSORINFO();

            using (var screenshot = new System.Drawing.Bitmap((int)captureWidth, (int)captureHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                using (var dc = System.Drawing.Graphics.FromImage(screenshot))
                {
                    // Copies from rect's top-left corner on screen into the bitmap's origin. The
                    // size comes from the bitmap, so a zeroed rect dimension still starts at
                    // rect.Left/Top but spans the whole primary-screen extent.
                    dc.CopyFromScreen(rect.Left, rect.Top, 0, 0, screenshot.Size, CopyPixelOperation.SourceCopy);
                    // capture current mouse point icon
                    cursorInfo.cbSize = Marshal.SizeOf(typeof(User32.CURSORINFO));
                    // GetCursorInfo needs cbSize set before the call, which the line above does.
                    if (User32.GetCursorInfo(out cursorInfo))
                    {
                        // flags is compared for equality, so the cursor is drawn only when flags
                        // equals CURSOR_SHOWING exactly.
                        if (cursorInfo.flags == User32.CURSOR_SHOWING)
                        {
                            // The cursor's screen position is made relative to the rect's
                            // top-left corner, where the image starts.
                            User32.DrawIcon(dc.GetHdc(), cursorInfo.ptScreenPos.x - rect.Left, cursorInfo.ptScreenPos.y - rect.Top, cursorInfo.hCursor);
                            // The device context taken by GetHdc must be released before the
                            // Graphics object is used again or disposed.
                            dc.ReleaseHdc();
                        }
                    }

                    // The output size depends only on the primary screen, not on rect. A null
                    // result means the capture is returned at its captured size.
                    BitmapResolution resoluton = determinateResoltion();
                    Bitmap resizedSnapshot = screenshot;
                    bool needDispose = false;
                    if (resoluton != null)
                    {
                        // ResizeImage returns a new bitmap, which is disposed in the finally
                        // below. The original screenshot is disposed by its using block.
                        resizedSnapshot = ResizeImage(screenshot, resoluton.Width, resoluton.Height);
                        needDispose = true;
                    }
                    try
                    {
                        // This is reached when ResizeImage caught an exception; the caller then
                        // gets null instead of an image.
                        if (resizedSnapshot == null)
                        {
                            return null;
                        }

                        // GetHbitmap creates an unmanaged GDI bitmap.
                        // CreateBitmapSourceFromHBitmap copies its pixels, so the handle is
                        // deleted in the finally whether or not the conversion succeeds.
                        var hBitmap = resizedSnapshot.GetHbitmap();
                        try
                        {
                            return Imaging.CreateBitmapSourceFromHBitmap(
                                hBitmap,
                                IntPtr.Zero,
                                Int32Rect.Empty,
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        }
                        finally
                        {
                            DeleteObject(hBitmap);
                        }
                    }
                    finally
                    {
                        if (needDispose && resizedSnapshot != null)
                        {
                            resizedSnapshot.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// P/Invoke used to free the GDI handle created by GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// capture screen bitmap size convert
        /// </summary>
        /// <returns></returns>
        private static BitmapResolution determinateResoltion()
        {
            // Computes the downscaled size from the primary screen's physical pixel size.
            BitmapResolution resolton = new BitmapResolution();

            int thisRealPrimaryScreenWidth = (int)(thisDpiWidthFactor * SystemParameters.PrimaryScreenWidth);
            int thisRealPrimaryScreenHeight = (int)(thisDpiHeightFactor * SystemParameters.PrimaryScreenHeight);

            // No resize happens when the screen has no more pixels than 1920x1080 and also fits
            // within 2880x1620. For example, 1600x900 returns null, while 1920x1200 (2304000
            // pixels) goes on to be resized.
            if ((thisRealPrimaryScreenWidth * thisRealPrimaryScreenHeight) <= (DEFAULT_WIDTH * DEFAULT_HEIGHT) 
                && (thisRealPrimaryScreenWidth <= 2880) && (thisRealPrimaryScreenHeight <= 1620))
            {
                return null;
            }

            // Cross-multiplying compares aspect ratios without division; a screen no wider than
            // 16:9 gets height 1080 and a scaled width. Example 1920x1200: 1920*1080 = 2073600 <=
            // 1200*1920 = 2304000, so the height is 1080 and the width is 1920*1080/1200 = 1728.
            if (thisRealPrimaryScreenWidth * DEFAULT_HEIGHT <= thisRealPrimaryScreenHeight * DEFAULT_WIDTH)
            {           
                resolton.Height = DEFAULT_HEIGHT;
                resolton.Width = thisRealPrimaryScreenWidth * DEFAULT_HEIGHT / thisRealPrimaryScreenHeight;
            }
            else
            {
                // This branch handles screens wider than 16:9. For 3440x1440 the width is 1920 and
                // the height is 1440*1920/3440 = 803 after integer division. A 3840x2160 screen
                // hits equality in the branch above and becomes exactly 1920x1080.
                resolton.Width = DEFAULT_WIDTH;
                resolton.Height = thisRealPrimaryScreenHeight * DEFAULT_WIDTH / thisRealPrimaryScreenWidth;
            }

            return resolton;
        }

        /// <summary>
        /// conver capture bitmap to a pointed size bitmap
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private static Bitmap ResizeImage(System.Drawing.Bitmap bmp, int newW, int newH)
        {
            try
            {
                // Draws the whole source into a new bitmap of the given size with bicubic
                // interpolation, stretching if the aspect ratios differ. Any exception, such as a
                // zero size, is swallowed and null is returned. The caller owns the returned
                // bitmap.
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();

                return b;
            }
            catch
            {
                return null;
            }

        }
    }

    /// <summary>
    /// capture exception
    /// </summary>
    class ScreenCaptureException : System.Exception
    {

    }

}
