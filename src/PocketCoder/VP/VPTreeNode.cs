/*
 * Provides one node of a custom-drawn tree. Each node owns a child collection and computes its own
 * geometry during Draw, which walks the subtree depth-first and carries a running y position.
 * Nodes under a collapsed parent are still visited with show set to false, so OnShowWindow(false)
 * reaches them, but they take up no height. Init must run before Invalidate, because that method
 * reads parentNodes and parentNode. ExpandPoint and CenterPoint exist only after the first Draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using PocketCoder.VP.VPTreeViewIntern;

namespace PocketCoder.VP
{
    public class VPTreeNode
    {
        #region Constructor

        public VPTreeNode(VPTreeView tree)
        {
            ConstructNode(tree);
        }

        public VPTreeNode(VPTreeView tree, bool expanded)
        {
            this.expanded = expanded;
            ConstructNode(tree);
        }

        /// <summary>
        /// Shared by both constructors. Expanded stays true unless the second constructor passes
        /// false.
        /// </summary>
        private void ConstructNode(VPTreeView tree)
        {
            treeView = tree;
            nodes = new VPTreeNodes(tree, this);
            linePen = new Pen(Color.Black);
            linePen.DashStyle = DashStyle.Dash;
        }

        /// <summary>
        /// Links the node to its parent collection and stores its depth. X is recomputed later from
        /// the level in Draw.
        /// </summary>
        public void Init(VPTreeNodes parentNodes, int startY, int level)
        {
            this.parentNodes = parentNodes;
            parentNode = parentNodes.ParentNode;
            this.level = level;

            location = new Point(0, startY);
        }

        #endregion Constructor

        #region Public members

        public VPTreeView Tree
        {
            get { return treeView; }
        }

        #region Parent

        public virtual VPTreeNode ParentNode
        {
            get { return parentNode; }
        }

        #endregion Parent

        #region Node management

        public void SetInsertedInTree() {
            nodes.SetInsertedInTree();
        }
        #endregion Node management

        #region Geometry Information

        public Point Location
        {
            get { return location; }
        }

        public void EnsureVisible()
        {
            treeView.EnsureVisible(Location);
        }

        #endregion Geometry Information

        #region Node Information

        public bool ItemHasChildren()
        {
            return nodes.GetChildrenCount() > 0;
        }

        #endregion Node Information

        #region Connections

        public VPTreeNodes VPNodes
        {
            get { return nodes; }
        }

        #endregion Connections

        #region Recursive Node Access

        /// <summary>
        /// Counts this node plus its descendants, and a collapsed node counts as 1 when only
        /// expanded nodes are wanted. Example: an expanded node with two leaf children gives 3.
        /// </summary>
        public int GetItemCountRecursive(bool expandedOnly)
        {
            if (expandedOnly && !Expanded) return 1;
            return nodes.GetChildCountRecursive(expandedOnly) + 1;
        }

        #endregion Recursive Node Access

        #endregion Public members

        #region Public members - Properties

        #region Expanded

        public bool Expanded
        {
            get
            {
                return expanded;
            }
            // Invalidates even when the value does not change.
            set
            {
                expanded = value;
                Invalidate();
            }
        }

        private void ShowWindow(bool show)
        {
            if (this.show != show)
            {
                this.show = show;
                OnShowWindow(show);
            }
        }
        #endregion Expanded

        #region Level

        public int Level
        {
            get
            {
                return level;
            }
        }

        #endregion Level

        #region UI

        public Point GetExpandPoint()
        {
            return ExpandPoint;
        }

        public Point GetCenterPoint()
        {
            return CenterPoint;
        }

        /// <summary>
        /// Returns a square of side ButtonHeight + 1 centred on CenterPoint, grown by half a button
        /// on each side when HelpUser is true. Example: ButtonHeight 12 and center (50,20) give
        /// (44,14,13,13), or (38,8,25,25) when enlarged.
        /// </summary>
        private Rectangle GetButtonRegion(bool HelpUser) {
            int height = treeView.ButtonHeight;
            Rectangle rc = new Rectangle(CenterPoint.X - height / 2, CenterPoint.Y - height / 2, height + 1, height + 1);
            if (HelpUser)
                rc.Inflate(height / 2, height / 2);
            return rc;
        }

        #endregion UI

        #endregion Public members - Properties

        #region Protected members
        /// <summary>
        /// ShowWindow should show/hide the connected Window by OnShowWindow
        /// </summary>
        /// <param name="show"></param>
        protected virtual void OnShowWindow(bool show) 
        {

        }

        /// <summary>
        /// The enlarged button region is tested first and toggles Expanded. Otherwise the click is
        /// passed to the children, but only while this node is expanded.
        /// </summary>
        public bool OnMouseDown(Rectangle r)
        {   
            //if the window is not shown, there is no meaning 
            //for a press on a window, which is shown far away
            //from the node.
            if (show)
            {
                if (GetButtonRegion(true).IntersectsWith(r))
                {
                    Expanded = !Expanded;
                    return true;
                }
            }

            return Expanded && VPNodes.OnMouseDown(r);
        }

        #endregion Protected members

        #region Privates

        public void InvalidateButton()
        {   
            Tree.Invalidate(GetButtonRegion(false));
        }

        public void Invalidate()
        {
            // Nodes of a hidden tree or under a collapsed parent are skipped.
            if (treeView.Parent.Visible == false || parentNode != null && !parentNode.Expanded) return;

            // Repaints the connector line from the last sibling's expand point down to the bottom
            // of this node. An empty point means that sibling was never drawn, so no line is
            // invalidated.
            Point lastExpandPoint;
            int count = parentNodes.Count;
            if (count > 0)
                lastExpandPoint = parentNodes.GetAt(count - 1).GetExpandPoint();
            else
                lastExpandPoint = parentNodes.GetFirstExpandPoint();

            int bottom = Location.Y + treeView.NodeHeight;

            if (!lastExpandPoint.IsEmpty)
            {
                treeView.Invalidate(new Rectangle(lastExpandPoint.X, lastExpandPoint.Y, 1, bottom - lastExpandPoint.Y));
            }

            // Everything from this node's top to the tree's bottom is repainted, because later
            // rows may have moved.
            treeView.Invalidate(new Rectangle(0, Location.Y, treeView.Width, treeView.Height - Location.Y));
        }

        #region Drawing

        #region Draw Node Button

        /// <summary>
        /// Draws a box with a minus sign, and adds the vertical bar of a plus when the node is
        /// collapsed. Nodes without children get no button.
        /// </summary>
        private void XDrawButton(Graphics g)
        {
            if (!ItemHasChildren()) return;

            int height = treeView.ButtonHeight;
            int xMid = CenterPoint.X - height / 2;
            int yMid = CenterPoint.Y - height / 2;
            g.FillRectangle(lightGrayBrush, xMid, yMid, height, height);
            g.DrawRectangle(blackPen, xMid, yMid, height, height);

            g.DrawLine(blackPen, xMid + 2, yMid + height / 2, xMid + height - 2, yMid + height / 2);
            if (!Expanded)
            {
                g.DrawLine(blackPen, xMid + height / 2, yMid + 2, xMid + height / 2, yMid + height - 2);
            }

        }

        #endregion Draw Node Button

        #region Draw Lines

        private void XDrawLine(Graphics g, Pen pen, Point p1, Point p2)
        {
            g.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
        }

        #endregion Draw Lines

        /// <summary>
        /// The overridable method that is called to draw the node.
        /// </summary>
        /// <param name="g">The g.</param>
        protected virtual void OnDrawNode(Graphics g) 
        {

        }

        /// <summary>
        /// Draws the node and its child nodes.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clipRectangle"></param>
        /// <param name="curHeight"></param>
        /// <returns></returns>
        public int Draw(Graphics g, Rectangle clipRectangle, int curHeight, Point lastExpandPoint, bool show)
        {   
            // Returns the y position below this node and its drawn subtree. Example: NodeHeight
            // 33, curHeight 4, lastExpandPoint (20,0), Indent 20, level 0 give ExpandPoint
            // (20,20), CenterPoint (40,20), location (40,4) and a return of 37 for a leaf.
            bool beenDrawn = false;

            if (show)
            {   
                OnShowWindow(true); 

                int yMid = curHeight + treeView.NodeHeight / 2;
                ExpandPoint = new Point(lastExpandPoint.X, yMid);
                CenterPoint = new Point(Tree.Indent + lastExpandPoint.X, yMid);

                //draw node expand line if necessary
                Rectangle r = new Rectangle(lastExpandPoint.X, lastExpandPoint.Y, 1, ExpandPoint.Y - lastExpandPoint.Y);
                if (clipRectangle.IntersectsWith(r))
                {
                    XDrawLine(g, linePen, ExpandPoint, lastExpandPoint);
                }

                location = new Point(Tree.Indent * (level + 2), curHeight);

                r = new Rectangle(Location.X, Location.Y, treeView.Width, treeView.NodeHeight);
                if (clipRectangle.IntersectsWith(r))
                {
                    XDrawLine(g, linePen, ExpandPoint, CenterPoint);
                    beenDrawn = true;
                }

                curHeight += treeView.NodeHeight;
                // Children draw their connectors from this node's center.
                lastExpandPoint = CenterPoint;
            }
            else
            {
                // A hidden node does not advance curHeight, so it takes up no vertical space.
                OnShowWindow(false);
            }

            OnDrawNode(g);

            //draw child nodes
            curHeight = nodes.Draw(g, clipRectangle, curHeight, lastExpandPoint, show && Expanded);

            // The button is drawn after the child lines so it sits on top of them, and only when
            // this node's row intersected the clip rectangle.
            if (show)
            {
                //only draw node button when node has at least one child
                if (beenDrawn)
                {
                    XDrawButton(g);
                }
            }

            return curHeight;
        }

        #endregion Drawing

        #endregion Privates


        //IMPLEMENTATION
        private Pen linePen;
        protected VPTreeView treeView;

        //privates
        protected VPTreeNode parentNode;
        private VPTreeNodes parentNodes;
        /// <summary>
        /// Protected so XVPTreeNode can move a hidden node to its parent's Y.
        /// </summary>
        protected Point location;

        private VPTreeNodes nodes;
        private int level;
        private bool expanded = true;

        protected bool show = true;
        private Point ExpandPoint;
        private Point CenterPoint;
        
        private Pen blackPen = new Pen(Color.Black);

        private SolidBrush lightGrayBrush = new SolidBrush(Color.LightGray);
    }
}
