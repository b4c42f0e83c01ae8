using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace PocketCoder.VP.VPTreeViewIntern
{
    public class VPTreeNodes
    {
        private List<VPTreeNode> nodes;

        private VPTreeNode parentNode;
        /// <summary>
        /// Y just below the last drawn node. New nodes appended by Add are initialised at this Y.
        /// Before the first Draw it is the tree height.
        /// </summary>
        int                endY;

        VPTreeView         tree;
        bool               insertedInTree;
        Point              firstExpandPoint;
        public VPTreeNodes(VPTreeView tree,VPTreeNode parentNode)
        {
            nodes    = new List<VPTreeNode>();
            endY     = tree.Height;       
            this.tree    = tree;
            insertedInTree = false;
            this.parentNode = parentNode;
        }

        public VPTreeNode ParentNode
        {
            get
            {
                return parentNode;
            }
        }

        public int Count
        {
            get
            {
                return nodes.Count;
            }
        }

        public void SetInsertedInTree() 
        {
            insertedInTree = true;
            foreach(VPTreeNode node in nodes) {
                node.SetInsertedInTree();
            }
        }

        public Point GetFirstExpandPoint() 
        {
            return firstExpandPoint;
        }

        public int Draw(Graphics g,
                        Rectangle clipRectangle,            
                        int       curY,                     // last Y position
                        Point     lastExpandPoint,          // expand node which was last drawn
                        bool      show)
        {
            // The caller's expand point is recorded before the loop, so GetFirstExpandPoint
            // returns the point preceding this list.
            firstExpandPoint = lastExpandPoint;
            endY = curY;
           
            foreach(VPTreeNode node in nodes) 
            {
                // Each node draws from where the previous one ended, and passes its own expand
                // point on to the next node.
                endY = node.Draw(g, clipRectangle, endY, lastExpandPoint, show);
                lastExpandPoint = node.GetExpandPoint();
            }
            return endY;
        }

        // node was added...
        private void InitNewNode(VPTreeNode node, int endY) 
        {            
            // Children sit one level deeper than their parent; top-level nodes are at level 1.
            node.Init(this, endY, (parentNode != null) ? parentNode.Level+1 : 1);
            // Invalidation happens only once the list is part of a displayed tree; before that,
            // the nodes are just initialised.
            if (insertedInTree) 
            {
                node.SetInsertedInTree();

                // set new plusButton
                if(this.ParentNode != null) {
                    this.ParentNode.InvalidateButton();
                }
                node.Invalidate();
            }
        }

        public void Insert(VPTreeNode node, VPTreeNode pred)
        {
            // A null or unknown pred appends the node at the end.
            int predIndex = pred == null ? -1 : IndexOf(pred);
            if (predIndex == -1 )
                Add(node);
            else
            {
                nodes.Insert(predIndex, node);
                // After the insert, the former occupant of index predIndex is at predIndex+1. Its Y is taken as
                // the new node's starting position, so the new node goes before pred.
                InitNewNode(node, nodes[predIndex+1].Location.Y);
            }
        }

        /// <summary>
        /// Adds a node at the end of the nodes list
        /// </summary>
        /// <param name="node"></param>
        public void Add(VPTreeNode node) 
        {
            nodes.Add(node);
            InitNewNode(node, endY); 
        }

        public void Remove(VPTreeNode node) {
            if(node == null)
                return;

              nodes.Remove(node);
              if (insertedInTree) {
                 // Everything from the removed node's Y downward is repainted, because the nodes
                 // below it shift up.
                 tree.Invalidate(new Rectangle( 0,node.Location.Y,tree.Width,tree.Height ));
              }
        }
        
        /// <summary>
        /// returns the index of node in nodes or -1 if node is null or not found
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int IndexOf(VPTreeNode node)
        {
            return nodes.IndexOf(node);
        }

        /// <summary>
        /// returns the i-th tree node
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public VPTreeNode GetAt(int i) 
        {
            if (i < 0 || nodes.Count <= i)
                return null;
            return nodes[i];
        }
          
        /// <summary>
        /// returns the number of direct subnodes of this node
        /// </summary>
        /// <returns></returns>
        public int GetChildrenCount() 
        {
            return nodes.Count;
        }


       /// <summary>
       /// returns the number of nodes defined by this node
       ///  + all direct and indirect subnodes of this node
       /// </summary>
       /// <param name="expandedOnly">only count expanded nodes</param>
       /// <returns></returns>
        public int GetChildCountRecursive(bool expandedOnly) 
        {
            int count = 0;
            foreach(VPTreeNode node in nodes) {
                count += node.GetItemCountRecursive(expandedOnly);
            }
            return count;
        }

        /// <summary>
        /// Die Methode OnMouseDown wird aufgerufen, wenn der MouseDown-Event auftritt und muss
        /// dann überprüfen, welches Ereignis als nächstes eintritt.
        /// </summary>
        /// <remarks>
        /// Dabei wird überprüft, ob durch den MouseDown eventuell der Node markiert  oder 
        /// der Request-Hilfetext (+ X) gezeigt werden soll, ...
        /// 
        /// In den sich aufteilenden Knoten-Bäumen werden je nach Position des Mouse-Calls unterschiedliche 
        /// Methoden aufgerufen (OnMouseDown in unteren Knoten).
        /// </remarks>
        /// <param name="e"></param>
        public void OnMouseDown(MouseEventArgs e)
        {
            OnMouseDown(new Rectangle(e.X, e.Y, 1, 1));
        }

        /// <summary>
        /// Die Methode OnMouseDown wird aufgerufen, wenn der MouseDown-Event auftritt und muss
        /// dann überprüfen, welches Ereignis als nächstes eintritt.
        /// </summary>
        /// <remarks>
        /// Dabei wird überprüft, ob durch den MouseDown eventuell der Node markiert  oder 
        /// der Request-Hilfetext (+ X) gezeigt werden soll, ...
        /// 
        /// In den sich aufteilenden Knoten-Bäumen werden je nach Position des Mouse-Calls unterschiedliche 
        /// Methoden aufgerufen (OnMouseDown in unteren Knoten).
        /// </remarks>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool OnMouseDown(Rectangle r)
        {
            foreach(VPTreeNode node in nodes) 
            {
                // The first node that handles the click stops the search; later siblings are not
                // asked.
                if (node.OnMouseDown(r))
                    return true;
            }
            return false;
        }
        
        
    }
}
