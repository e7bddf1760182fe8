/*
 * Checks the overlay by what it draws: each test writes settings into the program folder, builds a
 * Form1, renders it into a bitmap and finds the pixels of the text colour and the image colour to
 * test the window's styles, the block's place in each grid cell and the text's place beside the
 * scaled image. The last test starts the real program twice and checks the per-user settings and
 * that one copy is left running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WatermarkHelper;
using WatermarkInRDP;
using Xunit;
using ContentAlignment = WatermarkHelper.ContentAlignment;

namespace WatermarkTests
{
    public class OverlayTests : ProgramFolderTest
    {
        /// <summary>
        /// Reads the extended style to check the click-through bit.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// A 300 x 200 block at the bottom centre of each cell, with a date line under the text;
        /// the image is shown only when a path is given.
        /// </summary>
        private static WatermarkSettings Settings(int tiles, TextPosition position, string imagePath)
        {
            return new WatermarkSettings()
            {
                Width = 300,
                Height = 200,
                NoOfSqaureOfTiles = tiles,
                Opacity = 0.5,
                ShowDate = true,
                ShowImage = imagePath != null,
                WatermarkImagePath = imagePath,
                AspectRatio = true,
                ContentAlignment = ContentAlignment.BottomCenter,
                TextInfo = new TextProperties() { WatermarkText = "Watermark", FontName = "DejaVu Sans", FontSize = 20, FontStyle = WatermarkHelper.FontStyle.Bold, Color = "Red", Position = position },
            };
        }

        /// <summary>
        /// The overlay's drawing, one ARGB value a pixel, row by row.
        /// </summary>
        private static int[] Draw(Form1 form)
        {
            // The bitmap has the size of the form, which covers the screen.
            using (Bitmap bitmap = new Bitmap(form.Width, form.Height))
            {
                form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.Size));
                // 32-bit ARGB makes each int one pixel that compares directly with Color.ToArgb.
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int[] pixels = new int[bitmap.Width * bitmap.Height];
                // One copy of the whole buffer works because 32-bit rows need no padding.
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bitmap.UnlockBits(data);
                return pixels;
            }
        }

        /// <summary>
        /// Where the drawing has the color.
        /// </summary>
        private static Point[] Find(int[] pixels, Color color)
        {
            // Rows are as wide as the screen, matching Draw because the form covers the screen.
            int width = Screen.PrimaryScreen.Bounds.Width;
            // Only exact matches count, so blended edge pixels of the text or image are left out.
            return Enumerable.Range(0, pixels.Length).Where(i => pixels[i] == color.ToArgb()).Select(i => new Point(i % width, i / width)).ToArray();
        }

        /// <summary>
        /// The smallest rectangle that holds all the points.
        /// </summary>
        private static Rectangle Area(Point[] points)
        {
            // The + 1 makes the right and bottom edges exclusive, as Rectangle expects.
            return Rectangle.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X) + 1, points.Max(p => p.Y) + 1);
        }

        [Fact]
        public void OverlayCoversTheScreenWithTheAlignedBlockInEachCell()
        {
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            foreach (int tiles in new[] { 1, 2 })
            {
                new Helper().WriteSettingInFile(Settings(tiles, TextPosition.Top, null));
                using (Form1 form = new Form1())
                {
                    form.Show();
                    Assert.Equal(screen, form.Bounds);
                    Assert.True(form.TopMost);
                    Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                    Assert.Equal(0.5, form.Opacity);
                    // The transparent bit of the extended style, added by WindowsServices.
                    Assert.Equal(0x20, GetWindowLong(form.Handle, -20) & 0x20);

                    // Bottom center in each of the tiles x tiles cells.
                    Size cell = new Size(screen.Width / tiles, screen.Height / tiles);
                    // Bottom centre: on a 1920 x 1080 screen with 2 tiles the cells are 960 x 540,
                    // and cell 3 has its block at (960 + 330, 1080 - 200).
                    Rectangle[] blocks = Enumerable.Range(0, tiles * tiles).Select(i => new Rectangle(i % tiles * cell.Width + (cell.Width - 300) / 2, (i / tiles + 1) * cell.Height - 200, 300, 200)).ToArray();
                    Point[] text = Find(Draw(form), Color.Red);
                    // Every cell holds some red, and no red lies outside the blocks.
                    Assert.All(blocks, block => Assert.Contains(text, block.Contains));
                    Assert.Empty(text.Where(p => !blocks.Any(block => block.Contains(p))));
                }
            }
        }

        [Fact]
        public void TextStandsAboveOrBelowTheImageScaledIntoTheRoomLeft()
        {
            string imagePath = Path.Combine(this.TempFolder, "Blue.png");
            // A solid image with a 2 : 1 width to height ratio, so the scaled image should stay
            // about twice as wide as high.
            using (Bitmap image = new Bitmap(40, 20))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.Blue);
                }
                image.Save(imagePath, ImageFormat.Png);
            }
            foreach (TextPosition position in new[] { TextPosition.Top, TextPosition.Bottom })
            {
                new Helper().WriteSettingInFile(Settings(1, position, imagePath));
                using (Form1 form = new Form1())
                {
                    int[] pixels = Draw(form);
                    Rectangle text = Area(Find(pixels, Color.Red));
                    Rectangle image = Area(Find(pixels, Color.Blue));
                    // Text and image must not overlap, in the order the position asks for.
                    Assert.True(position == TextPosition.Top ? text.Bottom <= image.Top : image.Bottom <= text.Top);
                    // Scaled up from 40 x 20 into the room that the text leaves, proportions kept.
                    Assert.InRange(image.Height, 100, 200 - text.Height);
                    // Allows a few pixels off the 2 : 1 ratio from rounding in the scaling.
                    Assert.InRange(image.Width - 2 * image.Height, -8, 8);
                }
            }
        }

        [Fact]
        public void ProgramKeepsPerUserSettingsAndOneCopyPerSession()
        {
            string userSettings = Path.Combine(this.TempFolder, "config", Helper.ApplicationName, Helper.ConfigFileName);
            Process first = this.Start();
            Process second = null;
            try
            {
                // Waits up to 600 x 100 ms for the first copy to write the user's settings.
                for (int i = 0; i < 600 && !File.Exists(userSettings); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.True(File.Exists(userSettings));
                // In this mode nothing is written to the program folder.
                Assert.False(File.Exists(Path.Combine(Helper.AppliactionDirectory, Helper.ConfigFileName)));

                second = this.Start();
                // Starting a second copy in the same session ends the first, while the second
                // keeps running.
                Assert.True(first.WaitForExit(60000));
                Assert.False(second.HasExited);
            }
            finally
            {
                // Leftover copies are killed so they do not hold the folders used by later tests.
                foreach (Process copy in new[] { first, second }.Where(p => p != null && !p.HasExited))
                {
                    copy.Kill();
                    copy.WaitForExit();
                }
            }
        }

        private Process Start()
        {
            string program = Path.Combine(Helper.AppliactionDirectory, "WatermarkInRDP.exe");
            ProcessStartInfo info = new ProcessStartInfo(program, "1");
            // The Mono.Runtime type exists only when running under Mono.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono names another process after its runtime's file, so the copies run through a
                // copy of the runtime under the program's name, the name Windows gives them.
                string runtime = Path.Combine(this.TempFolder, "WatermarkInRDP");
                if (!File.Exists(runtime))
                    File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
                // The program path is quoted so spaces in it survive, and the same argument
                // follows.
                info = new ProcessStartInfo(runtime, "\"" + program + "\" 1");
            }
            // Starts the file directly, without the shell.
            info.UseShellExecute = false;
            return Process.Start(info);
        }
    }
}
