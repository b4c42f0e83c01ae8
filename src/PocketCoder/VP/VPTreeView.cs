/*
 * Provides a scrolling panel that holds the root node collection and draws the whole tree itself
 * on each paint, offset by the scroll position. Indent, row height and button size are fixed at
 * construction from the primary screen width. Nodes can set IgnoreNextPaint to suppress exactly
 * one repaint.
 */
using System.Drawing;
using System.Windows.Forms;


using PocketCoder.VP.VPTreeViewIntern;

namespace PocketCoder.VP
{   
    public class VPTreeView : Panel
    {   
        private int indent;
        private Point firstExpand;
        private int nodeHeight;
        private int buttonHeight;

        private VPTreeNodes nodes;
        
        
        private Font font;

        public VPTreeView()
        {            
            this.AutoScroll = true;
           
            TreeFont = new Font("Arial", 6F, FontStyle.Regular);
            nodes = new VPTreeNodes(this, null);
            nodes.SetInsertedInTree();
            
            this.BackColor = Color.White;
            
            // Screens wider than 320 pixels get indent 20 and row height 6 + 27 = 33; smaller ones
            // get indent 10 and row height 19.
            if (Screen.PrimaryScreen.Bounds.Width > 320)
            {
                indent = 20;
                nodeHeight = (int) TreeFont.Size + 27;
            }
            else
            {
                indent = 10;
                nodeHeight = (int) TreeFont.Size + 13;
            }

            // The button is 40 percent of the row height, rounded down to an even number so half
            // of it is a whole number: 33 gives 12, and 19 gives 6.
            buttonHeight = (int) (nodeHeight * 0.4);
            if (buttonHeight % 2 == 1) buttonHeight--;
            
            firstExpand = new Point(Indent, 0);
            this.AutoScroll = true;

            // The highlight handler runs through the Paint event, which base.OnPaint raises, so a
            // skipped paint also skips highlighting.
            this.Paint += new PaintEventHandler(VPGraphics.VPRenderService.Instance.DrawHighlight);
            
        }

        public int OriginalHeight
        {
            get
            {
                return this.Parent.Height;
            }
        }
        
        public int Indent
        {
            get { return indent; }
        }

        public int ButtonHeight
        {
            get { return buttonHeight; }
        }

        public int NodeHeight
        {
            get { return nodeHeight; }
        }

        public VPTreeNodes VPNodes
        {
            get { return nodes; }
        }

        
        private bool ignoreNextPaint = false;

        public bool IgnoreNextPaint
        {
            get { return ignoreNextPaint; }
            set { ignoreNextPaint = value; }
        }

     
        public Font TreeFont
        {
            get {
                return font;
            } set {
                font = value;
            }
        }
        
        public void EnsureVisible(Point pt) 
        {
            this.AutoScrollPosition = pt;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            VPNodes.OnMouseDown(e);
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // AutoScrollPosition is negative when scrolled, so drawing starts above the visible
            // area. The first row sits 4 pixels down, and its connectors start one Indent from the
            // left.
            if (!ignoreNextPaint)
            {
                base.OnPaint(e);
                firstExpand = new Point(AutoScrollPosition.X + Indent, AutoScrollPosition.Y);
                nodes.Draw(e.Graphics, e.ClipRectangle, (AutoScrollPosition.Y + 4), firstExpand, true);
            }
           
            // The flag is cleared whether or not this paint was skipped, so it suppresses only one
            // paint.
            ignoreNextPaint = false;
        }

        public static VPTreeView CreateTreeView(Control parent) {
            VPTreeView tree = new VPTreeView();
            tree.Dock = DockStyle.Fill;
            // A null parent leaves the tree unattached.
            if (parent != null) parent.Controls.Add(tree);
            return tree;
        }
    }
}
