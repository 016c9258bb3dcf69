/*
 * Shows five image buttons above a text label. Clicking one sets the parent GameBoard's active
 * color and disposes the bar. Its statics also serve other code: labels looked up by key, bitmaps
 * loaded from resources named with a "_" prefix, and the ShowOverlay and UseAltOverlay flags that
 * OverlayPanel reads when painting.
 */
using System;
using System.Resources;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Engine;

namespace Game
{
    public class ToggleBar : Control
    {
        internal const string PathSeparator = "\\";
        internal const string ExtensionSeparator = ".";
        internal const string ResourcePrefix = "_";

        /// \brief Конструктор.
        ///
        /// \param location Левый верхний угол (позиция).
        /// \param size     Размер.
        /// \param txl      Цвет текста.
        /// \param cl       Цвет заднего фона.
        public ToggleBar(Point location, Size size, Color txl, 
                                            Color cl)
        {
            Location = location;
            Size = size;
            textColor = txl;
            BackColor = cl;

            ResourceManager manager = InfoDialog.GetResourceManager();
            EventHandler h = new EventHandler(HandleButtonClick);
            int i = 0;

            while (i < 5)
            {
                Buttons[i] = new B.TileButton();

                Bitmap image = (Bitmap)manager.GetObject
                                             (ResourcePrefix + i.ToString());
                Buttons[i].A = image;
                Buttons[i].Size = image.Size;
                Buttons[i].Click += h;
                // Shift binds looser than subtraction, so the buttons are centered horizontally
                // and within the top half. Example: Width 300, Height 120 and 40-pixel images give
                // x 50, 90, 130, 170, 210 and y 10.
                Buttons[i].Location = new Point

                              ((Width - 5 * image.Width >> 1)
              + i * image.Width, (Height >> 1) - image.Height >> 1);
                Controls.Add(Buttons[i++]);
            }

            manager.ReleaseAllResources();
        }


        /// \brief  Загружает битмап из ресурсов.
        internal static Bitmap LoadBitmap(short index)
        {
            ResourceManager manager = InfoDialog.GetResourceManager();
            Object source = null;

            try
            {
                // A failed lookup leaves source null, so callers get null back. The cast below
                // sits outside the try.
                source = manager.GetObject(ResourcePrefix + index.ToString());
            }
            catch {}

            Bitmap b = (Bitmap)source;
            manager.ReleaseAllResources();
            return b;
        }

        internal static String GetLabel(short key)
        {
            // LabelTable must be filled first. An absent key gives null.
            return (String)LabelTable[key];
        }

        public static String GetTitle()
        {
            return GetLabel(1) + 
                           GetLabel(16);
        }



        protected virtual void HandleButtonClick(Object source, EventArgs args)
        {
            GameBoard board = (GameBoard)Parent;
            
            for (int i = 0; i < 5; i++)
            {
                B.TileButton current = Buttons[i];

                if (current.Equals(source))
                {
                    // Buttons 0 to 3 select colors 1 to 4, and button 4 selects 0. The bar
                    // disposes itself after any click.
                    board.State.ActiveColor = i == 4 ? 0 : i + 1;
                    break;
                }
            }
            Dispose();
        }

        /// \brief  Возвращает битмап кнопки по умолчанию.
        protected Bitmap LoadCachedBitmap()
        {
            CachedBitmap = LoadBitmap(10);
            return CachedBitmap;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (B.TileButton current in Buttons)
                    current.Dispose();
            }

            // Released whatever the value of disposing, unlike the buttons.
            if (CachedBitmap != null)
                CachedBitmap.Dispose( );

            base.Dispose(disposing);
        }



        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Italic))
            using (B.BoardPainter painter = new B.BoardPainter(e.Graphics))
            {
                // Subtracting 1 keeps the right and bottom edges of the frame inside the control.
                // The label fills the lower half.
                painter.B(new Rectangle(0, 0, Width - 1, 
                              Height - 1), Tile.B(Tile.Palette.F), 
                                   BackColor, true);


                painter.A(GetLabel(19), textColor, font,
                          new Rectangle(0, Height >> 1, 
                                       Width, Height >> 1));
            }
        }



        public static bool UseAltOverlay = true;
        private Color textColor;
        internal static Hashtable LabelTable;
        internal static string DefaultLabel;

        /// \brief Битмап кнопки по умолчанию.
        protected Bitmap CachedBitmap;

        public static bool ShowOverlay;

        protected B.TileButton[] Buttons = new B.TileButton[5];
    }
}
