/*
 * Connects a tree node to a VPComponentRow. The node shows or hides the row's items, integrates
 * the row once at the node's location, and draws it at the node's Y. When the row reports it
 * during drawing, the node asks the tree to skip its next paint. Setting ComponentRow also sets
 * the row's HostNode back-reference.
 */
using System.Drawing;
using PocketCoder.VP.VPTreeViewIntern;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPGraphics
{
    public class XVPTreeNode : VPTreeNode
    {   
        private VPComponentRow row;
        protected XVPTreeView tree;
        
        public XVPTreeNode(XVPTreeView tree, VPComponentRow row) : base(tree)
        {
            ComponentRow = row;
        }

        public XVPTreeNode(XVPTreeView tree, VPComponentRow row, bool expanded) : base(tree, expanded)
        {
            ComponentRow = row;
        }

        protected override void OnShowWindow(bool show)
        {
            row.ShowItems(show);
 
            if (!show)
            {
                // A hidden node takes its parent's Y, so the hidden row is positioned at the
                // parent before the highlight check.
                location.Y = parentNode.Location.Y;
                VPRenderService.Instance.CheckRowForHighlight(ComponentRow);
            }
        }

        protected override void OnDrawNode(Graphics g)
        {
            // Under a collapsed parent nothing is drawn. VPTreeNode.Draw still calls this method
            // for hidden nodes.
            if (parentNode != null && !parentNode.Expanded) 
                return;
    
            if (!row.Integrated)
            {
                row.Integrate(Location);
            }

            // When DrawItems returns true, VPTreeView skips exactly one OnPaint and then clears
            // the flag.
            if (row.DrawItems(location.Y))
            {   
                Tree.IgnoreNextPaint = true;
            }

        }

        /// <summary>
        /// This cast throws if the parent is not an XVPTreeNode.
        /// </summary>
        public new XVPTreeNode ParentNode
        {
            get
            {
                return (XVPTreeNode) base.ParentNode;
            }
        }

        public VPComponentRow ComponentRow
        {
            get { return row; }
            set
            {
                row = value;
                row.HostNode = this;
            }
        }
    }
}
