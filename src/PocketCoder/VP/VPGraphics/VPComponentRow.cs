/*
 * Holds one line of components in the visual tree. Rows form a doubly linked chain through Next
 * and Pred, and each setter also sets the back link on the other row. Add puts a component both in
 * the items list and in a buffer queue. Integrate places the head, and IntegrateBuffer then takes
 * the buffered components in order, lays them out left to right and moves the components after
 * them. Niveau is the nesting depth. A row whose head is a wrapper takes as Super the nearest
 * earlier row that is not deeper, and GetNextIndependent and Dispose skip rows that are deeper or
 * depend on this row.
 */
using System;
using System.Collections.Generic;

namespace PocketCoder.VP.VPGraphics
{
    using System.Drawing;
    using System.Windows.Forms;
    using VPLogics;

    /// <summary>
    /// A component row contains all the components that are part of the given
    /// actions.  Only the first component contains a reference to the action.
    /// </summary>
    public class VPComponentRow : Control, IDisposable
    {
        //------------------------ Field(s) ------------------------|
        private VPComponentRow next;
        private VPComponentRow pred;
        /// <summary>
        /// Set only by CheckDependency, and only for rows whose head is a wrapper; it stays null
        /// otherwise.
        /// </summary>
        private VPComponentRow super;
        private int niveau;                             // ComponentRow-internal from 0 to ...

        /// <summary>
        /// Components waiting for layout, in the order Add queued them; IntegrateComponent takes
        /// them out again.
        /// </summary>
        private Queue<VPComponent> buffer = new Queue<VPComponent>();
        /// <summary>
        /// Every component of the row in the order added; the first one is Head.
        /// </summary>
        private List<VPComponent> items = new List<VPComponent>();

        /// <summary>
        /// Set once the head has been placed; after that, Integrate and IntegrateHead return at
        /// once.
        /// </summary>
        private bool integrated;
        private XVPTreeNode node;

        private VPScope scope;

        //------------------------ Constructor(s) ------------------------|
        public VPComponentRow(VPComponentRow pred, VPComponentRow next, VPComponent head, int niveau, VPScope scope)
        {
            // Through the setters, pred.next and next.pred both become this row, so the new row is
            // linked in between them.
            this.Pred = pred;
            this.Next = next;

            this.Niveau = niveau;

            this.scope = scope;

            if (head != null)
            {
                head.ComponentRow = this;
                this.Add(head);

                // Needs Head, which is why it runs only when a head was given.
                this.CheckDependency();
            }
            else
            {
                this.super = null;
            }
        }

        public void ClearBuffer(VPComponent item)
        {
            // Drops all queued components and, if an item is given, queues that item alone as the
            // next start for IntegrateBuffer.
            this.Buffer.Clear();

            if (item != null)
            {
                this.Buffer.Enqueue(item);
            }
        }

        public void Integrate(Point location)
        {
            if (integrated)
            {
                return;
            }
            // Head is null only when no item was ever added, and in that case there is nothing to
            // place.
            if (this.Head == null && this.Buffer.Count == 0)
            {
                throw new NullReferenceException(Resources.getStr("Attempt to integrate non- " +
                                                 "existing head"));
            }

            // The head must be placed first, because IntegrateBuffer does nothing until integrated
            // is true.
            this.IntegrateHead(location);
            
            this.IntegrateBuffer();
        }

        private void IntegrateHead(Point location)
        {
            if (this.integrated)
            {
                return;
            }

            this.Head.Location = location;
            this.Head.Parent = this.HostNode.Tree;
            this.integrated = true;
        }

        private void CheckDependency()
        {
            // Only wrapper heads get a Super. For example, if the earlier rows, nearest first,
            // have niveau 2 and 1 and this row has 1, the loop skips the niveau-2 row and stops at
            // the niveau-1 row.
            if (this.Head.Type.Equals(VPType.Wrapper))
            {
                VPComponentRow here = this.Pred;
                
                while (here != null && here.Niveau > this.niveau)
                {
                    here = here.Pred;
                }

                this.super = here;          
            }
        }

        public void AddCompletely(VPComponent item)
        {
            // Adds the item, then its children recursively in order, so the buffer holds a parent
            // before its subtree.
            this.Add(item);
            this.AddChildrenCompletely(item);

            this.CheckDependency();
        }
        

        /// <summary>
        /// Will recursivley add all the children of an item to the
        /// component row.
        /// </summary>
        /// <param name="item"></param>
        public void AddChildrenCompletely(VPComponent item)
        {
            foreach (VPComponent child in item.Children)
            {
                AddCompletely(child);
            }
        }
        
        private Point IntegrateComponent(VPComponent comp, Point p)
        {
            // An infix operator's left operand, the next item in the buffer, is placed before the
            // operator itself. For example a+b is queued as +, a, b and laid out as a, +, b.
            if (comp.Logic.IsInfixFunction())
            {
                p = this.IntegrateComponent(Buffer.Dequeue(), p);
            }

            comp.Parent = this.HostNode.Tree;
            comp.Location = p;
            // The next x is the current x plus this component's width plus XDist.
            p = new Point(p.X + comp.Width + VPEnvironment.Instance.XDist, p.Y);

            // For an infix operator the left child was already placed above, so one child fewer
            // remains.
            int n = comp.Logic.IsInfixFunction() ? comp.Children.Count - 1 : comp.Children.Count;

            for (int i = 0; i < n; i++)
            {
                p = IntegrateComponent(Buffer.Dequeue(), p);
            }

            return p;
        }
        
        public void IntegrateBuffer()
        {
            if (!integrated || this.Buffer.Count == 0)
            {
                return;
            }
            VPComponent head = Buffer.Dequeue();
            // Layout starts at the dequeued component's current location, and toX is the x just
            // past the last one placed.
            int toX = this.IntegrateComponent(head, head.Location).X;
            
            // When the dequeued component is the head, Shift does nothing. When ClearBuffer left a
            // nested component first, Shift moves the parts of the row to its right.
            this.Shift(head, toX);
        }

        private void RemoveFromNode()
        {
            // A row with no parent node is removed from the tree's own node list.
            if (this.ParentNode == null)
            {
                this.HostNode.Tree.VPNodes.Remove(this.HostNode);
            }
            else
            {
                this.ParentNode.VPNodes.Remove(this.HostNode);
            }
        }
        
        /// <summary> 
        /// Invalidates a component row and all its items. 
        /// </summary>
        /// <param name="root">Is used for recursion</param>
        private void Dispose(VPComponentRow root)
        {
            if (this.Head != null)
            {
                this.Head.Delete(false);
            }

            VPComponentRow next = this.Next;

            // Only the root disposes the rows that follow while they are deeper than it or depend
            // on it, so each is disposed once. The link to the next row is read before each one is
            // disposed.
            while (this == root && next != null && (next.Niveau > this.Niveau || next.Super == root))
            {
                VPComponentRow followingRow = next.Next;

                next.Dispose(root);
                next = followingRow;
            }

            RemoveFromNode();
            // The row is removed from its node before the control itself is disposed.
            base.Dispose();
        }

        public new void Dispose()
        {
            this.Dispose(this);
        }

        public VPComponentRow GetNextIndependent()
        {
            VPComponentRow next = this.Next;

            // For example, with this row at niveau 1 and later rows at 2, 3, a niveau-1 row whose
            // Super is this row, and then 0, the niveau-0 row is returned.
            while (next != null && (next.Niveau > this.Niveau || next.Super == this))
            {
                next = next.Next;
            }
            return next;
        }

        
        public VPComponent GetLast()
        {
            VPComponent here = this.Head;

            // Follows the last child at each level down to the rightmost leaf of the head's
            // subtree.
            while (here.HasChildren())
            {
                here = here.Children[here.Children.Count - 1];
            }

            return here;
        }

        public void Add(VPComponent item)
        {
            this.items.Add(item);
            item.ComponentRow = this;
            this.Buffer.Enqueue(item);
        }
       
        private int Shift(VPComponent start, int toX)
        {
            // Walks from start up to Head. At each level, an infix parent whose left child is
            // start moves to toX, since it comes right after its left operand; then start's right
            // siblings are moved, and the walk goes on with the parent.
            while (start != this.Head)
            {
                VPComponent parent = start.Super;

                if (parent.Logic is VPFunction && ((VPFunction)parent.Logic).Infix && 
                    parent.GetLeftChild() == start)
                {
                    parent.Location = new Point(toX, parent.Location.Y);

                    toX = parent.Location.X + parent.Width + VPEnvironment.Instance.XDist;
                }

                start = start.GetRightSibling();

                while (start != null)
                {
                    toX = start.TraverseXCoordinate(toX);
                    start = start.GetRightSibling();
                }

                start = parent;
            }
            
            return toX;
        }
        
        public void ShiftX(VPComponent start, int toX)
        {
            if (start == null)
            {
                return;
            }

            // When start has children, they are laid out first, XDist after toX.
            if (start.HasChildren())
            {
                toX += VPEnvironment.Instance.XDist;

                foreach (VPComponent child in start.Children)
                {
                    toX = child.TraverseXCoordinate(toX);
                }
            }
            
            // Adds XDist again so that what follows start keeps the standard gap.
            this.Shift(start, toX + VPEnvironment.Instance.XDist);
        }

          public bool DrawItems(int y)
          {
              // The items are redrawn only when the head is not already at y; the result tells the
              // caller whether anything moved.
              bool moved = Head.Location.Y != y;

              if (moved)
              {
                  foreach (VPComponent item in this.items)
                  {
                      item.Draw(y);
                  }
              }
              
              return moved;
          }

          public void ShowItems(bool show)
          {
              foreach (VPComponent item in this.items)
              {
                  if (show)
                  {
                      item.Show();
                  }
                  else
                  {
                      item.Hide();
                  }
              }
          }
        
          public XVPTreeNode HostNode
          {
              get
              {
                  return this.node;
              }
              set
              {
                  this.node = value;
              }
          }
        
          /// <summary>
          /// Null for a top-level node, which is the case RemoveFromNode checks for.
          /// </summary>
          public XVPTreeNode ParentNode
          {
              get
              {
                  return this.HostNode.ParentNode;
              }
          }
        public VPComponentRow Next
        {
            get
            {
                return this.next;
            }
            set
            {
                if (value != null)
                {
                    value.pred = this;
                }

                this.next = value;
            }
        }

        /// <summary>
        /// Pred der direkt Vorgänger in der Reihe ist.
        /// </summary>
        public VPComponentRow Pred
        {
            get
            {
                return this.pred;
            }
            set
            {
                if (value != null)
                {
                    value.next = this;
                }

                this.pred = value;
            }
        }

        public VPComponentRow Super
        {
            get
            {
                return this.super;
            }
        }

        public VPComponent Head
        {
            get
            {
                if (this.items.Count > 0)
                {
                    return this.items[0];
                }

                return null;
            }
        }

        public int Niveau
        {
            get
            {
                return this.niveau;
            }
            set
            {
                this.niveau = value;
            }
        }

        public VPScope Scope
        {
            get
            {
                return this.scope;
            }
            set
            {
                this.scope = value;
            }
        }

        public Queue<VPComponent> Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        public bool Integrated
        {
            get
            {
                return this.integrated;
            }
        }

        public List<VPComponent> Items
        {
            get
            {
                return this.items;
            }
        }
        
    }
}
