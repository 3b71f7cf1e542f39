using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Welririx.Core.Attachments
{
    /// <summary>Image types and thumbnails of attachments (PNG, at most 96 pixels a side; a file that is not an image gets a card with its type).</summary>
    public static class ImageUtility
    {
        private const int ThumbnailSize = 96;
        private static readonly string[] s_GraphicTypes = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        /// <summary>Whether the file name or URI ends in the extension of an image type that can be shown.</summary>
        public static bool IsKnownGraphicType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            int end = fileName.IndexOfAny(new[] { '?', '#' });
            string ext = Path.GetExtension(end < 0 ? fileName : fileName.Substring(0, end));
            return s_GraphicTypes.Contains(ext.ToLowerInvariant());
        }

        /// <summary>Makes the thumbnail of a file of the folder beside it ("name.thumb.png").</summary>
        public static Result CreateThumbnail(string directory, string fileName, out string thumbnailFileName)
        {
            thumbnailFileName = fileName + ".thumb.png";
            return WriteThumbnail(Path.Combine(directory, fileName), Path.Combine(directory, thumbnailFileName));
        }

        /// <summary>
        /// Makes the thumbnail of an attachment in the Thumbnails folder of its catalog's folder when it is missing; an
        /// attachment without one is given "key_name.thumb.png" and saved.
        /// </summary>
        public static Result CheckAndFixThumbnail(IAttachment attachment)
        {
            string folder = Path.Combine(ServerApplication.Path, attachment.Catalog.URIPath ?? "");
            Result r = Result.Success;
            if (string.IsNullOrEmpty(attachment.ThumbFile))
            {
                attachment.ThumbFile = attachment.AttachmentKey + "_" + attachment.AttachmentID + ".thumb.png";
                if (attachment.IsLoaded) r = attachment.Update();
            }
            string thumbnail = Path.Combine(folder, "Thumbnails", attachment.ThumbFile);
            if (r.IsSuccess && !File.Exists(thumbnail))
                r = WriteThumbnail(Path.Combine(folder, attachment.AttachmentID), thumbnail);
            return r;
        }

        private static Result WriteThumbnail(string file, string thumbnail)
        {
            try
            {
                if (!File.Exists(file)) return new Result(typeof(ImageUtility), 2110, ResultSeverity.Error, "The file " + file + " is missing.");
                Directory.CreateDirectory(Path.GetDirectoryName(thumbnail));
                using (var bitmap = new Bitmap(ThumbnailSize, ThumbnailSize))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    if (IsKnownGraphicType(file))
                        using (Image image = Image.FromFile(file))
                        {
                            double scale = Math.Min(1.0, Math.Min((double)ThumbnailSize / image.Width, (double)ThumbnailSize / image.Height));
                            int w = Math.Max(1, (int)(image.Width * scale)), h = Math.Max(1, (int)(image.Height * scale));
                            g.DrawImage(image, (ThumbnailSize - w) / 2, (ThumbnailSize - h) / 2, w, h);
                        }
                    else
                        using (var font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
                        using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        {
                            g.DrawRectangle(Pens.Gray, 8, 4, ThumbnailSize - 17, ThumbnailSize - 9);
                            g.DrawString(Path.GetExtension(file).TrimStart('.').ToUpperInvariant(), font, Brushes.DimGray, new RectangleF(0, 0, ThumbnailSize, ThumbnailSize), format);
                        }
                    bitmap.Save(thumbnail, ImageFormat.Png);
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(ImageUtility), 2111, ResultSeverity.Error, "No thumbnail could be made of " + file + ": " + e.Message, e);
            }
        }
    }
}
