/*
 * Sets up a fresh main window for each test: the constructor repeats Program.Main's static setup,
 * resets LevelBuilder.IsAlternate and AppSettings.CardPause, and wires a new ScreenPanel to the
 * notice queue, and Dispose closes it and stops the shared timer. Tests run synchronously, with
 * Tick raising the timer's tick by hand, Pump running the message loop until a condition holds,
 * and Get, Set and Call reaching members by name. Parallel runs are disabled because this state is
 * static and shared.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Engine;
using Game;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Opens the main window as Program.Main does, and reaches the boards' protected parts.
    /// </summary>
    public class Ui : IDisposable
    {
        /// <summary>
        /// Static and FlattenHierarchy let protected and public statics of base types be found;
        /// private members are not inherited, so Get and Set still walk BaseType.
        /// </summary>
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        protected ScreenPanel Window;

        public Ui()
        {
            ToggleBar.LabelTable = new Hashtable();
            Tile.d = Tile.B(Tile.Palette.H);
            InfoPanel.ActiveIcon = ToggleBar.LoadBitmap(8);
            InfoPanel.InactiveIcon = ToggleBar.LoadBitmap(9);
            LevelBuilder.IsAlternate = false;
            // Resetting these statics each time keeps one test's values, such as StartTests'
            // alternate decks, from leaking into the next.
            AppSettings.CardPause = 5;
            Window = new ScreenPanel();
            NotificationQueue.Worker = new WaitCallback(Window.ShowNotice);
        }

        public void Dispose()
        {
            Window.Dispose();
            ScreenPanel.AnimationTimer.Enabled = false;
        }

        protected AppForm Board
        {
            get { return (AppForm)Get(Window, "board"); }
        }

        /// <summary>
        /// Starts a game from the window's menu handler, with the timer stopped so that Tick
        /// drives it.
        /// </summary>
        protected AppForm Open(string handler)
        {
            Window.Show();
            Call(Window, handler, Window, EventArgs.Empty);
            // The timer is stopped after the handler runs, so game steps advance only through
            // Tick.
            ScreenPanel.AnimationTimer.Enabled = false;
            return Board;
        }

        public static void Tick(int count)
        {
            // Invoking Timer's protected OnTick raises Tick at once, as if an interval had passed.
            MethodInfo onTick = typeof(System.Windows.Forms.Timer).GetMethod("OnTick", All);
            for (int i = 0; i < count; i++)
                onTick.Invoke(ScreenPanel.AnimationTimer, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Pumps the window's messages until done holds, for at most the given time.
        /// </summary>
        public static bool Pump(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                // The deadline is checked only while done is false, so a true condition wins even
                // at the limit; a false one returns after at most the limit plus one pump and 5 ms
                // sleep.
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        public static void MouseDown(Control control, Point point)
        {
            Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
        }

        public static void Click(Control control)
        {
            Call(control, "OnClick", EventArgs.Empty);
        }

        public static Point Centre(Tile tile)
        {
            return new Point(tile.L.X + tile.L.Width / 2, tile.L.Y + tile.L.Height / 2);
        }

        public static object Get(object target, string name)
        {
            // A Type passed as target reads a static member, with null as the instance.
            Type type = target as Type ?? target.GetType();
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                if (field != null)
                    return field.GetValue(target is Type ? null : target);
                PropertyInfo property = type.GetProperty(name, All);
                if (property != null)
                    return property.GetValue(target is Type ? null : target, null);
            }
            throw new MissingMemberException(name);
        }

        public static void Set(object target, string name, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingMemberException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
                foreach (MethodInfo method in type.GetMethods(All))
                    if (method.Name == name && method.GetParameters().Length == args.Length && method.DeclaringType == type)
                        return method.Invoke(target, args);
            throw new MissingMethodException(name);
        }

        public static TileList List(params Tile[] tiles)
        {
            TileList list = new TileList();
            foreach (Tile tile in tiles)
                list.Add(tile);
            return list;
        }

        /// <summary>
        /// A face-up card drawn from the deck's sheet.
        /// </summary>
        public static Tile Card(int suit, int rank)
        {
            Tile tile = new Tile(suit, rank);
            tile.N = true;
            return tile;
        }
    }
}
