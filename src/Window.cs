/*
 * Shows a WinForms window whose picture box displays a bitmap the caller fills through Blit. Open
 * must be called first: it creates the bitmap at the requested size, and the PixelBox scales that
 * bitmap to the client area with nearest-neighbour sampling. Blit copies a frame into the bitmap,
 * requests a repaint and pumps pending window messages itself. This lets the caller's own loop
 * drive painting and key handling without Application.Run.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GarvoVan
{
    public class Window
    {
        private Form     _form;
        private PixelBox _pictureBox;
        private Bitmap   _image;
        private bool     _wantsToQuit;

        public bool Open(int x, int y, bool fullscreen)
        {
            // An RGB bitmap ignores the top byte, which the back buffer leaves at zero; Mono draws
            // an ARGB bitmap with that byte as fully transparent.
            _image = new Bitmap(x, y, PixelFormat.Format32bppRgb);
            _form = new Form();
            _form.BackColor      = Color.Black;
            _form.Text = "Apex";
            _form.KeyDown += OnKeyDown;

            // Fullscreen gives a borderless window covering the bounds of the screen that holds
            // the form. The bitmap keeps its size and is zoomed to fit.
            if (fullscreen)
            {
                var bounds = Screen.FromControl(_form).Bounds;
                _form.StartPosition  = FormStartPosition.Manual;
                _form.Location       = new Point(bounds.Left, bounds.Top);
                _form.FormBorderStyle = FormBorderStyle.None;
                _form.ClientSize     = new Size(bounds.Width, bounds.Height);
                _form.BringToFront();
            }
            else
            {
                // Windowed mode makes the client area exactly the bitmap size, so Zoom draws it at
                // 1:1.
                _form.StartPosition   = FormStartPosition.CenterScreen;
                _form.FormBorderStyle = FormBorderStyle.FixedSingle;
                _form.ClientSize      = new Size(x, y);
            }

            _pictureBox = new PixelBox();
            _pictureBox.Width  = _form.ClientSize.Width;
            _pictureBox.Height = _form.ClientSize.Height;
            // Anchoring to all four sides keeps the box filling the form if the client area
            // changes.
            _pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Zoom keeps the aspect ratio, so in fullscreen any unused strip shows the form's
            // black background.
            _pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            _pictureBox.Image = _image;

            _form.Controls.Add(_pictureBox);

            _form.Show();

            return true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape ends the whole process immediately, from inside the key handler.
                Environment.Exit(0);
            }
        }

        public bool WantsToQuit
        {
            get { return _wantsToQuit; }
        }

        public void Close()
        {

        }

        /// <summary>
        /// data is row-major with one int per pixel and must hold width*height values.
        /// </summary>
        public void Blit(int[] data)
        {
            var rect = new Rectangle(0, 0, _image.Width, _image.Height);
            var bitmapData = _image.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

            var ptr = bitmapData.Scan0;

            // The destination pointer advances by Stride, the bitmap's row pitch, while the source
            // index advances by the width.
            for (var y = 0; y < bitmapData.Height; y++)
            {
                Marshal.Copy(data, y * _image.Width, ptr, _image.Width);

                ptr += bitmapData.Stride;
            }

            _image.UnlockBits(bitmapData);
            _pictureBox.Invalidate();
            // DoEvents processes the paint and key messages queued since the previous frame.
            Application.DoEvents();

        }
    }

    class PixelBox : PictureBox
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nearest-neighbour sampling keeps scaled pixels as sharp blocks. PixelOffsetMode.Half
            // aligns samples to pixel centres so the image is not shifted by half a pixel.
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            base.OnPaint(e);
        }
    }

}
