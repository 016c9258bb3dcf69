/*
 * Builds the tiles for a level from a puzzle source created by reflection. CreateForLevel records
 * the level and picks a layout holding, for each row, the value passed as the second argument of
 * puzzle.I. FillBoard then creates the renderer and bitmaps, adds tiles for every row and column
 * plus extras for some levels, and shuffles them. LoadBoard repeats the same walk against the
 * existing Tile.c, so FillBoard must run first. CreateForLevel sets IsAlternate for level 78 and
 * never clears it, which changes the layouts of later levels.
 */
using System;
using System.Drawing;
using System.Reflection;
using Engine;

namespace Game
{
    public class LevelBuilder
    {
        internal const short BaseLevel = 5;
        internal const short UpperBound = 12;
        internal const short SecondMarker = 13;
        internal const short TerminalMarker = 14;

        /// <summary>
        /// Writes first..last-1 through a pointer, then 13 and 14. The plain case adds a trailing
        /// 1; the alternate case adds a leading 1 unless the range is exactly count-2 long. The
        /// arguments must fill exactly count slots. Example: plain (6, 9, 12) gives
        /// [9,10,11,13,14,1]; alternate (14, 1, 13) gives 1..12, 13, 14.
        /// </summary>
        protected unsafe LevelBuilder(int count, int first, int last)
        {
            rowCount = count;
            layout = new int[count];

            fixed (int* start = layout)
            {
                int* pos = start;

                if (IsAlternate)
                {
                    if (count - 2 != last - first)
                        *pos++ = 1;

                    for (int i = first; i < last; i++)
                        *pos++ = i;

                    *pos++ = 13;
                    *pos++ = 14;
                }
                else
                {
                    for (int i = first; i < last; i++)
                        *pos++ = i;

                    *pos++ = 13;
                    *pos++ = 14;
                    *pos = 1;
                }
            }
        }

        /// <summary>
        /// CreateForLevel calls this only when IsAlternate is set, giving layout 7..12, 13, 14 and
        /// altLayout [4,3,2,1,11,12,13,14].
        /// </summary>
        protected unsafe LevelBuilder() : this(8, 7, 13)
        {
            altLayout = new int[rowCount];

            fixed (int* start = altLayout)
            {
                int* pos = start;

                for (int i = 4; i > 0; i--)
                    *pos++ = i;

                for (int i = 11; i < 15; i++)
                    *pos++ = i;
            }
        }

        /// <summary>
        /// currentLevel is stored even when no case matches and null is returned. After level 78,
        /// levels 52, 104 and 106 use (13, 1, 12), which gives layout 1..11, 13, 14.
        /// </summary>
        public static LevelBuilder CreateForLevel(int v)
        {
            LevelBuilder c = null;
            currentLevel = v;

            switch (v)
            {
            case 24:    c = new LevelBuilder(6, 9, 12); break;
            case 32:    c = new LevelBuilder(8, 7, 12); break;
            case 36:    c = new LevelBuilder(9, 6, 12); break;
            case 54:    c = IsAlternate ? new LevelBuilder() : new LevelBuilder(13, 2, 12); break;
            case 78:    IsAlternate = true;
                        c = new LevelBuilder(14, 1, 13);  break;
            case 52:
            case 104:
            case 106:   c = IsAlternate ? new LevelBuilder(13, 1, 12) : new LevelBuilder(13, 2, 12); break;
            }

            return c;
        }

        public unsafe void FillBoard(ref TileList tiles, Type type)
        {
            ConstructorInfo cnstrctrinf = type.GetConstructor
                                           (new Type[] { });
            E.DynamicDialog instance = (E.DynamicDialog)cnstrctrinf.Invoke(new object[] { });

            if (instance == null)
                throw new ApplicationException(
                    E.PuzzleFile.D((short)0) + E.PuzzleFile.D((short)1));

            E.PuzzleFile puzzle = (E.PuzzleFile)instance;
            bool alternate = IsAlternate && currentLevel == 54;
            int s = puzzle.E,
                v = puzzle.F;

            if (Tile.c != null)
                Tile.c.Dispose();

            Tile.c = new OverlayRenderer(puzzle.H, instance.T, s, v);
            Tile.e = new Bitmap

                              (rowCount * s, columnCount * v);

            // Column 5 gets 22 tiles: rows 1..21 from value i and row 22 from value 0, matching
            // Tile.g's width of 22 cells.
            if (alternate || currentLevel == 78)
            {
                Tile.g = new Bitmap

                                           (22 * s, v);

                int i = 1;

                for (; i < 22; i++)
                    tiles.Add(new Tile(5, i, puzzle.I(5, i)));

                tiles.Add(new Tile(5, i, puzzle.I(5, 0)));

                if (alternate)
                {
                    fixed (int* start = altLayout)
                    {
                        int* pos = start;

                        for (int k = 1; k <= rowCount; k++, pos++)
                            for (int j = 3; j <= columnCount; j++)
                                tiles.Add(new Tile(j, k, 

                                     puzzle.I(j, *pos)));
                    }

                    // Columns 3 and 4 are already filled from altLayout, so the main loop below
                    // fills only columns 1 and 2.
                }
            }
            else if (currentLevel == 54 && 
                                 !IsAlternate || currentLevel == 106)
            {
                // && binds tighter than ||, so this branch runs for level 54 without IsAlternate,
                // or for level 106. It adds one tile from value 0 and one without an image.
                Tile.g = new Bitmap(s, v);

                tiles.Add(new Tile(5, 1, puzzle.I
                             
                                            (5, 0)));
                tiles.Add(new Tile(5, 1));
            }

            fixed (int* start = layout)
            {
                int* pos = start;

                // Row k reads layout[k-1] for every column in that row.
                for (int k = 1; k <= rowCount; k++, pos++)
                    for (int j = 1; j <= (alternate ? 2 : columnCount); j++)
                        tiles.Add(new Tile(j, k, 

                             puzzle.I(j, *pos)));
            }

            // Levels 104 and 106 get an imageless tile for every column and row, 4 × rowCount more
            // tiles.
            if (currentLevel > 100)
                for (int j = 1; j <= columnCount; j++)
                    for (int k = 1; k <= rowCount; k++)
                        tiles.Add(new Tile(j, k));

            puzzle.Dispose();
            tiles.ShuffleTiles();
        }

        public unsafe void LoadBoard(Type type)
        {
            ConstructorInfo cnstrctrinf = type.GetConstructor
                                      (new Type[] { });
            E.DynamicDialog instance = (E.DynamicDialog)cnstrctrinf.Invoke(new object[] { });

            if (instance == null)
                throw new ApplicationException();

            E.PuzzleFile puzzle = (E.PuzzleFile)instance;
            bool alternate = IsAlternate && currentLevel == 54;
            int s = puzzle.E,
                v = puzzle.F;

            // Failures here are ignored, and a throw on the first disposal skips the others.
            try
            {
                Tile.c.SourceImage.Dispose();
                Tile.e.Dispose();
                Tile.g.Dispose();
            }
            catch {}

            Tile.c.SourceImage = instance.T;
            Tile.e = new Bitmap

                                (rowCount * s, columnCount * v);

            if (alternate || currentLevel == 78)
            {
                Tile.g = new Bitmap
                                             (22 * s, v);

                int i = 1;

                for (; i < 22; i++)
                    new Tile(5, i, puzzle.I
                                           (5, i));

                new Tile(5, i, puzzle.I(5, 0));

                if (alternate)
                {
                    fixed (int* start = altLayout)
                    {
                        int* pos = start;

                        for (int k = 1; k <= rowCount; k++, pos++)
                            for (int j = 3; j <= columnCount; j++)
                                new Tile(j, k, 

                                     puzzle.I(j, *pos));
                    }
                }
            }
            else if (currentLevel == 54 && 
                                 !IsAlternate || currentLevel == 106)
            {
                Tile.g = new Bitmap(s, v);

                new Tile(5, 1, puzzle.I
                                           (5, 0));
            }

            fixed (int* start = layout)
            {
                int* pos = start;

                for (int k = 1; k <= rowCount; k++, pos++)
                    for (int j = 1; j <= (alternate ? 2 : columnCount); j++)
                        new Tile(j, k, 

                             puzzle.I(j, *pos));
            }

            if (currentLevel > 100)
                for (int j = 1; j <= columnCount; j++)
                    for (int k = 1; k <= rowCount; k++)
                        new Tile(j, k);

            puzzle.Dispose();
        }


        public static bool IsAlternate;
        private static int currentLevel = 0;
        private int[] layout;
        private int[] altLayout;
        private int rowCount;
        private int columnCount = 4;
    }
}
