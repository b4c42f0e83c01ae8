/*
 * Draws visual program components and one red highlight frame through a single shared service
 * instance. Each component type maps to a private renderer that holds a colour set and text
 * padding. Subscribing a component attaches that renderer's paint and text-changed handlers, and
 * Change moves a component to another renderer. The highlight state (component, its tree control
 * and a cached boundary) is shared across calls: SetHighlight stores and invalidates it,
 * DrawHighlight paints it, and RemoveHighlight or CheckRowForHighlight clears it.
 */
using System.Drawing;
using System.Windows.Forms;

using PocketCoder.VP;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPGraphics
{
    /// <summary>
    /// Five colours that PaintClient uses together: the interior fill, the top-left bevel lines,
    /// the bottom-right bevel lines, the text brush and the one-pixel outline.
    /// </summary>
    public struct VPColorSet
    {
        public Color Background, ForegroundLight, ForegroundDark, Text, Border;

        public VPColorSet(
            Color bg,
            Color fl,
            Color fd,
            Color t,
            Color b)
        {
            Background = bg;
            ForegroundLight = fl;
            ForegroundDark = fd;
            Text = t;
            Border = b;
        }
    }

    public sealed class VPRenderService
    {
        /// <summary>
        /// Passed to GetBoundary for the highlight frame; TestBoundary also expects the highlighted
        /// component to sit at the boundary origin plus this offset.
        /// </summary>
        public static readonly Point BoundaryOffset = new Point(2, 2);

        /// <summary>
        /// Padding in pixels between a component's outline and its text, horizontally and
        /// vertically; every renderer built in the constructor uses it.
        /// </summary>
        public static readonly Point NormalBorder = new Point(5, 2);
        public static readonly VPColorSet DarkBlue = new VPColorSet(
            Color.FromArgb(80, 172, 232),
            Color.FromArgb(144, 198, 236),
            Color.FromArgb(21, 140, 215),
            Color.Black,
            Color.Black);
        public static readonly VPColorSet LightBlue = new VPColorSet(
            Color.FromArgb(182, 209, 236),
            Color.FromArgb(215, 230, 245),
            Color.FromArgb(132, 177, 222),
            Color.Black,
            Color.Black);
        public static readonly VPColorSet LightGreen = new VPColorSet(
            Color.FromArgb(198, 245, 137),
            Color.FromArgb(220, 249, 187),
            Color.FromArgb(172, 230, 102),
            Color.Black,
            Color.Black);
        public static readonly VPColorSet DarkGreen = new VPColorSet(
            Color.FromArgb(79, 227, 184),
            Color.FromArgb(140, 236, 206),
            Color.FromArgb(26, 166, 122),
            Color.Black,
            Color.Black);
        public static readonly VPColorSet Orange = new VPColorSet(
            Color.FromArgb(237, 223, 121),
            Color.FromArgb(244, 234, 180),
            Color.FromArgb(227, 202, 53),
            Color.Black,
            Color.Black);
        public static readonly VPColorSet Red = new VPColorSet(
            Color.FromArgb(236, 146, 122),
            Color.FromArgb(245, 196, 185),
            Color.FromArgb(229, 161, 67),
            Color.Black,
            Color.Black);

        /// <summary>
        /// Created once when the class is initialised; the constructor is private, so Instance is
        /// the only way to reach the renderers and the highlight state.
        /// </summary>
        private static readonly VPRenderService instance = new VPRenderService();

        /// <summary>
        /// The highlighted component, or null when there is none; control keeps that component's
        /// tree so the old frame area can still be invalidated after highlight is cleared.
        /// </summary>
        private VPComponent highlight;
        private Control control;
        /// <summary>
        /// Cached frame rectangle, recomputed by TestBoundary when the component moves; it keeps
        /// its last value after RemoveHighlight.
        /// </summary>
        private Rectangle boundary;

        /// <summary>
        /// Indexed by the integer value of VPType; Subscribe, Cancel and Change look up a renderer
        /// this way.
        /// </summary>
        private VPRenderer[] renderer = new VPRenderer[VPLogic.NUMBER_OF_TYPES];

        /// <summary>
        /// private constructor of the singleton
        /// </summary>
        private VPRenderService()
        {
            // Block and Wrapper share one renderer instance, as do Variable and Macro, so changing
            // its colours affects both types.
            VPRenderer temp = new VPRenderer(LightBlue, NormalBorder);    //Block
            renderer[(int)VPType.Block] = temp;
            renderer[(int)VPType.Wrapper] = temp;
            renderer[(int)VPType.Function] = new VPRenderer(LightGreen, NormalBorder);
            renderer[(int)VPType.Replaceable] = new VPRenderer(Orange, NormalBorder);
            temp = new VPRenderer(DarkBlue, NormalBorder);
            renderer[(int)VPType.Variable] = temp;
            renderer[(int)VPType.Macro] = temp;
            renderer[(int)VPType.SpecialForm] = new VPRenderer(DarkGreen, NormalBorder);
        }

        /// <summary>
        /// subscribe both paint and text change events of the client
        /// </summary>
        /// <param name="client"></param>
        public void Subscribe(VPComponent client)
        {
            renderer[(int)client.Logic.Type].Submit(client);
        }

        /// <summary>
        /// cancle both paint and text change events for the client
        /// </summary>
        /// <param name="client"></param>
        public void Cancel(VPComponent client)
        {
            renderer[(int)client.Logic.Type].Cancel(client);
        }

        /// <summary>
        /// exchange the appearance of the client
        /// </summary>
        /// <param name="client"></param>
        /// <param name="oldType"></param>
        /// <param name="newType"></param>
        public void Change(VPComponent client, VPType oldType, VPType newType)
        {
            // The old handlers are detached before the new ones are attached, so the old
            // renderer's paint handler does not also run; Invalidate then repaints the component
            // in the new colours.
            renderer[(int)oldType].Cancel(client);
            renderer[(int)newType].Submit(client);
            client.Invalidate();
        }

        /// <summary>
        /// shift the boundary in case there should be left movements
        /// </summary>
        private void TestBoundary()
        {
            try
            {
                // Example: with a boundary at (10, 20) and the offset (2, 2), a component at (12,
                // 22) keeps the cached rectangle, while any other location recomputes it.
                if (highlight.Location.X != boundary.X + BoundaryOffset.X || highlight.Location.Y != boundary.Y + BoundaryOffset.Y)
                    boundary = highlight.GetBoundary(BoundaryOffset); 
            }
            catch
            {
                // Any failure while reading the location or computing the boundary drops the
                // highlight instead of letting the paint fail.
                RemoveHighlight();
            }
        }

        public void SetHighlight(VPComponent comp)
        {
            // Clears the earlier component's mark and repaints its old frame area before the new
            // component replaces it.
            if (highlight != null) RemoveHighlight();

            highlight = comp;
            control = highlight.HostNode.Tree;

            boundary = comp.GetBoundary(BoundaryOffset);
            // The region is one pixel wider and two taller than the boundary, since DrawRectangle
            // puts the right and bottom edges at X+Width and Y+Height, just outside a rectangle of
            // exactly that size.
            comp.HostNode.Tree.Invalidate(
                new Rectangle(
                    boundary.X,
                    boundary.Y,
                    boundary.Width + 1,
                    boundary.Height + 2));
        }

        public void DrawHighlight(
            object sender,
            PaintEventArgs e)
        {
            // Has the signature of a paint handler; with no highlight nothing is drawn.
            if (highlight == null) return;

            // Runs before drawing so that the frame follows a component that has moved since
            // SetHighlight.
            TestBoundary();

            using (Pen penR = new Pen(Color.Red))
            {
                e.Graphics.DrawRectangle(penR, boundary);
            }
        }

        public void RemoveHighlight()
        {
            // Order matters: the mark is cleared while the component is still referenced, and the
            // old frame area is invalidated through control before that reference is dropped.
            if (highlight != null) highlight.Marked = false;
                       
            highlight = null;

            if (control != null) control.Invalidate(
                new Rectangle(
                    boundary.X,
                    boundary.Y,
                    boundary.Width + 1,
                    boundary.Height + 1)); 
            
            control = null;
        }

        /// <summary>
        /// checks if a component highlighter would lie at the given row,
        /// removes the highlighter in this case to avoid invalid access
        /// </summary>
        /// <param name="row"></param>
        public void CheckRowForHighlight(VPComponentRow row)
        {
            if (highlight == null) return;

            if (highlight.ComponentRow == row) RemoveHighlight();
        }

        /// <summary>
        /// singleton
        /// </summary>
        public static VPRenderService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// boundary of the highlight
        /// </summary>
        public Rectangle Boundary
        {
            get { return boundary; }
        }

        /// <summary>
        /// temporary class to wrap paint event handlers
        /// </summary>
        private class VPRenderer : IVPRenderer
        {
            private VPColorSet colorSet;
            private Point border;

            public VPRenderer(VPColorSet colorSet, Point border)
            {
                this.colorSet = colorSet;
                this.border = border;
            }

            /// <summary>
            /// subscribe both paint and text change events of the client
            /// </summary>
            /// <param name="client"></param>
            public void Submit(VPComponent client)
            {
                // The delegates are stored on the component itself so that Cancel can later remove
                // exactly these handlers.
                client.TextDelegate = new System.EventHandler(ResizeClient);
                client.PaintDelegate = new PaintEventHandler(PaintClient);
                client.Paint += client.PaintDelegate;
                client.TextChanged += client.TextDelegate;
            }

            /// <summary>
            /// cancel both paint and text change events for the client
            /// </summary>
            /// <param name="client"></param>
            public void Cancel(VPComponent client)
            {
                client.Paint -= client.PaintDelegate;
                client.TextChanged -= client.TextDelegate;
            }

            /// <summary>
            /// invoked by event Text Changed
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public void ResizeClient(object sender, System.EventArgs e)
            {
                if (!(sender is VPComponent)) return;

                VPComponent comp = (VPComponent)sender;

                VPEnvironment env = VPEnvironment.Instance;

                SizeF textSize;

                try
                {
                    // if text is empty replace it by a blank for correct calculation
                    // of size of the control
                    string text = comp.Text == "" ? " " : comp.Text;

                    // Measures with the font of the environment's current scope; if creating the
                    // graphics or measuring fails, the return below leaves the size unchanged.
                    using (Graphics g = comp.CreateGraphics())
                        textSize = g.MeasureString(
                            text,
                            env.GetFont(env.Scope));
                }
                catch 
                {
                    return;
                } 

                // Width and height are the floored text size, plus padding on both sides, plus 2
                // for the one-pixel outline. Example with NormalBorder (5, 2) and text measuring
                // 40.6 by 13.2: width 40 + 10 + 2 = 52, height 13 + 4 + 2 = 19.
                comp.Size = new Size(
                    (int)System.Math.Floor(textSize.Width) + 2 * Border.X + 2,
                    (int)System.Math.Floor(textSize.Height) + 2 * Border.Y + 2);
            }

            /// <summary>
            /// invoked by event Paint
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public void PaintClient(object sender, PaintEventArgs e)
            {
                if (!(sender is VPComponent)) return;

                VPComponent comp = (VPComponent)sender;

                using (Pen p = new Pen(Colors.Border))
                {
                    using (SolidBrush b = new SolidBrush(Colors.Background))
                    {
                        b.Color = Colors.Background;

                        // The interior fill stops one pixel inside each edge, leaving room for the
                        // outline drawn next on the control's outermost pixels.
                        e.Graphics.FillRectangle(b, 1, 1, comp.Size.Width - 2, comp.Size.Height - 2);

                        p.Color = Colors.Border;

                        e.Graphics.DrawRectangle(p, 0, 0, comp.Size.Width - 1, comp.Size.Height - 1);

                        p.Color = Colors.ForegroundLight;

                        // Light left and top lines, together with dark bottom and right lines one
                        // pixel inside the outline, give a raised bevel look.
                        e.Graphics.DrawLines(p, new Point[]{new Point(1, comp.Size.Height - 2),
						                                    new Point(1, 1),
						                                    new Point(comp.Size.Width-2, 1) });

                        p.Color = Colors.ForegroundDark;
                        e.Graphics.DrawLines(p, new Point[]{new Point(1,comp.Size.Height-2),
						                                    new Point(comp.Size.Width-2, comp.Size.Height-2),
						                                    new Point(comp.Size.Width-2, 1) });

                        b.Color = Colors.Text;
                        // The text starts at the padding offset, matching the space ResizeClient
                        // reserved; the font comes from the component's own scope.
                        e.Graphics.DrawString(comp.Text, VPEnvironment.Instance.GetFont(comp.Scope), b, Border.X, Border.Y);
                    }
                }
            }

            /// <summary>
            /// color scheme for control
            /// </summary>
            public VPColorSet Colors
            {
                get { return colorSet; }
                set { colorSet = value; }
            }

            /// <summary>
            /// border of the control to its text
            /// </summary>
            public Point Border
            {
                get { return border; }
                set { border = value; }
            }
        }
    }
}
