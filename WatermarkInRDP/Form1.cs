/*
 * Shows the watermark as a borderless, always-on-top window over the whole primary screen, with
 * mouse input passing through to the windows below. The constructor reads the settings once
 * through Helper, sizes and styles the window, loads the optional image and only then adds the
 * click-through style. Each paint measures the text, works out one block of text and image, lays
 * it out about its own centre, then repeats it in every cell of a square grid, moved to the chosen
 * alignment and rotated. Errors in either step are logged through Helper, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WatermarkHelper;

namespace WatermarkInRDP
{
    public partial class Form1 : Form
    {
        #region Properties

        private Helper helper = new Helper();
        /// <summary>
        /// Read once in the constructor; later changes to the settings file reach only a new
        /// window.
        /// </summary>
        private WatermarkSettings settings;
        /// <summary>
        /// Stays null when the image is turned off or its file is missing; Paint then skips both
        /// the scaling and the drawing of the image.
        /// </summary>
        private Image image;

        #endregion

        public Form1()
        {
            InitializeComponent();
            try
            {
                // Writes the default settings when there is no settings file yet.
                this.settings = this.helper.ReadSettingFromFile();
                // Only the primary screen is covered.
                this.Bounds = Screen.PrimaryScreen.Bounds;
                // Pixels in the back color become see-through, so only the watermark shows.
                this.TransparencyKey = this.BackColor;
                this.Opacity = this.settings.Opacity;
                // Variables in the stored path are expanded first; HelperTests shows %temp% and
                // other environment variables.
                string imagePath = Helper.GetImagePath(this.settings.WatermarkImagePath);
                if (this.settings.ShowImage && File.Exists(imagePath))
                {
                    this.image = Image.FromFile(imagePath);
                }
                // Comes after the styles above: changing some of them on a live window rebuilds its
                // styles and drops the click-through one.
                WindowsServices.SetWindowExTransparent(this.Handle);
            }
            catch (Exception ex)
            {
                // A throw in any step skips the steps after it, so a failed image load also leaves
                // the window without the click-through style.
                this.helper.WriteException("Exception in loading watermark", ex);
            }
        }

        #region Paint

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                TextProperties textInfo = this.settings.TextInfo;
                // One string for all the lines lets a single MeasureString and DrawString handle
                // them together.
                string text = string.Join(Environment.NewLine, this.GetLines());
                // The settings' style value is cast straight to the drawing library's FontStyle,
                // so the two must use the same numbers.
                using (Font font = new Font(textInfo.FontName, textInfo.FontSize, (System.Drawing.FontStyle)textInfo.FontStyle))
                using (Brush brush = new SolidBrush(Color.FromName(textInfo.Color)))
                using (StringFormat format = new StringFormat() { Alignment = StringAlignment.Center })
                {
                    // Measured without a width limit, so the lines are not wrapped.
                    SizeF textSize = e.Graphics.MeasureString(text, font);
                    SizeF imageSize = this.image == null ? SizeF.Empty : (SizeF)this.image.Size;
                    SizeF block = new SizeF(this.settings.Width, this.settings.Height);
                    if (this.settings.AutoRect)
                    {
                        // The block fits the content at its own size, with the image left
                        // unscaled: text 200 x 60 over an image 40 x 20 gives a block 200 x 80.
                        block = new SizeF(Math.Max(textSize.Width, imageSize.Width), textSize.Height + imageSize.Height);
                    }
                    else if (this.image != null)
                    {
                        // The image fills the room that the text leaves, or as much of it as its
                        // proportions allow.
                        SizeF room = new SizeF(block.Width, Math.Max(0, block.Height - textSize.Height));
                        // With a 300 x 200 block, text 30 high and a 40 x 20 image, the room is
                        // 300 x 170 and the scale min(7.5, 8.5) = 7.5, so the image grows to 300 x
                        // 150. Text as tall as the block leaves no room and the scale becomes
                        // zero.
                        float scale = Math.Min(room.Width / imageSize.Width, room.Height / imageSize.Height);
                        // Without kept proportions the image is stretched to fill the whole room.
                        imageSize = this.settings.AspectRatio ? new SizeF(imageSize.Width * scale, imageSize.Height * scale) : room;
                    }

                    // The block is laid out once about its own centre; each cell only moves and turns it.
                    float left = -block.Width / 2;
                    float top = -block.Height / 2;
                    float imageTop = top + textSize.Height;
                    RectangleF textRect = new RectangleF(left, top, block.Width, textSize.Height);
                    if (textInfo.Position == TextPosition.Bottom)
                    {
                        imageTop = top;
                        // Puts the text on the block's bottom edge: for a block 200 high and text
                        // 30 high, Y = 100 - 30 = 70, while the image moves to the top.
                        textRect.Y = -top - textSize.Height;
                    }
                    // The image is centred across, and centred down in whatever height the text
                    // and image leave unused.
                    RectangleF imageRect = new RectangleF(-imageSize.Width / 2, imageTop + (block.Height - textSize.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height);

                    // The grid is tiles by tiles; with zero the loops draw nothing.
                    int tiles = this.settings.NoOfSqaureOfTiles;
                    // Float division shares the screen's odd pixels among the cells instead of
                    // leaving a strip uncovered.
                    SizeF cell = new SizeF((float)this.ClientSize.Width / tiles, (float)this.ClientSize.Height / tiles);
                    // The alignments run left to right, then top to bottom, so the index gives the
                    // block's column and row in its cell.
                    int index = this.helper.GetIndex(this.settings.ContentAlignment);
                    for (int row = 0; row < tiles; row++)
                    {
                        for (int column = 0; column < tiles; column++)
                        {
                            // index % 3 of 0, 1 or 2 puts the block at the left, centre or right
                            // of its cell: cell 960 wide, block 300, centre gives column * 960 +
                            // 330.
                            float x = column * cell.Width + (cell.Width - block.Width) * (index % 3) / 2;
                            // index / 3 does the same for top, middle and bottom.
                            float y = row * cell.Height + (cell.Height - block.Height) * (index / 3) / 2;
                            // Each cell starts from a fresh transform, so moves and turns do not
                            // add up across cells.
                            e.Graphics.ResetTransform();
                            // Moving to the block's centre makes the rotation turn the block about
                            // that centre.
                            e.Graphics.TranslateTransform(x + block.Width / 2, y + block.Height / 2);
                            e.Graphics.RotateTransform(this.settings.RotationAngle);
                            e.Graphics.DrawString(text, font, brush, textRect, format);
                            if (this.image != null)
                            {
                                e.Graphics.DrawImage(this.image, imageRect);
                            }
                        }
                    }
                    // Leaves the Graphics unrotated for anything drawn after the watermark.
                    e.Graphics.ResetTransform();
                }
            }
            catch (Exception ex)
            {
                this.helper.WriteException("Exception in painting watermark", ex);
            }
        }

        /// <summary>
        /// The watermark text always comes first, then the optional user, date, host and address
        /// lines in that fixed order, read again on every paint.
        /// </summary>
        private List<string> GetLines()
        {
            List<string> lines = new List<string>() { this.settings.TextInfo.WatermarkText };
            if (this.settings.ShowUserName)
                lines.Add(Helper.GetCurrentUserName());
            if (this.settings.ShowDate)
                lines.Add(this.helper.GetDate);
            if (this.settings.ShowHostName)
                lines.Add(this.helper.GetHotsName);
            if (this.settings.ShowIpaddress)
                lines.Add(this.helper.GetIpAddress);
            return lines;
        }

        #endregion
    }
}
