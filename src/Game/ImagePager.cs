/*
 * Shows one page of images from a dialog built through a supplied constructor, as a 144-pixel
 * square preview with previous and next buttons to its right. Paging disposes the current image,
 * asks the dialog for another page, and rebuilds the preview. On Dispose, the last viewed image
 * goes to Tile.c as its source image when Tile.c exists.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Engine;

namespace Game
{
    internal class ImagePager : IDisposable
    {
        /// \brief Конструктор.
        ///
        /// \param  instance Конструктор источника картинок.
        /// \param  location Позиция (левый верхний угол).
        public ImagePager(ConstructorInfo instance, Point location)
        {
            dialog = (E.DynamicDialog)instance.Invoke(new Object[] { true });
            image = dialog.T;
            Picture = new PictureBox();

            PrevButton = InfoDialog.CreateIcon(1);
            NextButton = InfoDialog.CreateIcon(2);

            Picture.Location = location;

            int zone = 144;

            Picture.Size = new Size(zone, zone);
            Picture.Image = BuildImage();
            PrevButton.Location = new Point(location.X + zone, location.Y + 36);
            NextButton.Location = new Point(location.X + zone, PrevButton.Location.Y + PrevButton.Height);
            PrevButton.Click += new EventHandler(OnPrevClick);
            NextButton.Click += new EventHandler(OnNextClick);
        }

        /// <summary>
        /// Paints the framed background, takes the inner area from endRender.C, and draws the
        /// CellWidth by CellHeight corner of image into it with Tile.c's attributes. Tile.c must
        /// therefore be set whenever a preview is built.
        /// </summary>
        private Bitmap BuildImage()
        {
            const int size = 144;
            Bitmap bitmap = new Bitmap(size, size);
            Graphics graphics = Graphics.FromImage(bitmap);
            Rectangle area = new Rectangle(0, 0, size, size);

            using (B.BoardPainter endRender = new B.BoardPainter(graphics))
            {
                endRender.B(area, Tile.B(Tile.Palette.F), 
                                   Tile.B(Tile.Palette.H), false);

                area = endRender.C(area, OverlayRenderer.CellWidth, OverlayRenderer.CellHeight);
            }

            graphics.DrawImage(image, area, 0, 0, OverlayRenderer.CellWidth, OverlayRenderer.CellHeight, GraphicsUnit.Pixel,
                                                Tile.c.TransparentAttributes);
            graphics.Dispose();
            return bitmap;
        }

        private void OnPrevClick(Object a, EventArgs b)
        {
            ShowPage(E.DynamicDialog.A() - 1);
        }

        private void OnNextClick(Object a, EventArgs b)
        {
            ShowPage(E.DynamicDialog.A() + 1);
        }

        /// <summary>
        /// The old image and preview bitmap are disposed before they are replaced, so no other code
        /// may still hold them.
        /// </summary>
        private void ShowPage(int page)
        {
            image.Dispose();
            image = dialog.B(page);
            this.Picture.Image.Dispose();
            this.Picture.Image = BuildImage();
        }



        /// <summary>
        /// Ownership of image passes to Tile.c, whose previous source image is disposed first.
        /// Without Tile.c, the image is disposed here.
        /// </summary>
        public void Dispose()
        {
            ((E.PuzzleFile)dialog).Dispose();
            Picture.Image.Dispose();
            Picture.Dispose();
            PrevButton.Dispose();
            NextButton.Dispose();

            if (Tile.c != null)
            {
                Tile.c.SourceImage.Dispose();
                Tile.c.SourceImage = image;
            }
            else
                image.Dispose();
        }


        internal PictureBox Picture;
        internal Control PrevButton;
        internal Control NextButton;
        private E.DynamicDialog dialog;
        private Bitmap image;
    }
}
