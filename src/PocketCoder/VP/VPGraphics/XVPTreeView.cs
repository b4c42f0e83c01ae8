using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPTreeViewIntern;

using System.Collections.Generic;

namespace PocketCoder.VP.VPGraphics
{
    /// <summary>
    /// has own type of treenodes, implement AddToTree(...), implements all methods
    /// to build and access a visual program
    /// </summary>
    public class XVPTreeView : VPTreeView
    {
        VPScope scope;

        public XVPTreeView(VPScope scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// Insert rows at nextRow.Pred
        /// </summary>
        /// <param name="list"></param>
        /// <param name="nextRow"></param>
        public void AddToTree(List<VPComponentRow> list, VPComponentRow nextRow, bool expand)
        {
            if (list.Count == 0) return;
            
            VPComponentRow pred, prePred;
            VPComponentRow prevRow = list[0].Pred;

            // prePred is the nearest earlier row with a smaller Niveau, which is the parent
            // context of the first inserted row.
            if (prevRow != null)
            {
                prePred = prevRow.Pred;
                while (prePred != null && prePred.Niveau >= prevRow.Niveau) prePred = prePred.Pred;
            }
            else prePred = null;
            
            Stack<VPComponentRow> roadWay = new Stack<VPComponentRow>();
            roadWay.Push(prePred);

            foreach (VPComponentRow row in list)
            {
                // Once prevRow is null it is replaced by row at the end of the loop, so only the
                // first row can take this branch.
                if (prevRow == null) InsertInTree(row, null, null, expand);
                else if (row.Niveau > prevRow.Niveau) // insert son
                {
                    roadWay.Push(prevRow);
                    InsertInTree(row, prevRow.HostNode, null, expand);
                }
                else if (row.Niveau == prevRow.Niveau) // insert brother
                {
                    XVPTreeNode parent = prevRow.ParentNode;        
                    InsertNewRowAfter(parent, row, prevRow, expand);
                }
                else // insert brother, where brother row.Niveau < prevRow.Niveau
                {
                    // The ancestors deeper than the row are popped, so the remembered ancestor at
                    // the row's own level supplies the parent for a row that steps back out.
                    while (roadWay.Peek() != null && roadWay.Peek().Niveau > row.Niveau) roadWay.Pop();
                    pred = roadWay.Peek();
                    XVPTreeNode parent = pred != null ? pred.ParentNode : null;

                    if (row.Niveau < prevRow.Niveau) roadWay.Pop();
                    
                    InsertNewRowBefore(parent, row, nextRow, expand);
                }

                prevRow = row;
            }                   
        }

        /// <summary>
        /// Append a new block at rtComp.Pred
        /// </summary>
        /// <param name="next"></param>
        /// <returns></returns>
        public VPComponentRow InsertNewBlockRow(VPComponentRow next)
        {
            VPEnvironment.Instance.RenderService.RemoveHighlight();

            VPComponentRow row;

            if (next != null) row = new VPComponentRow(
                next.Pred,
                next,
                CreateBlockComponent(),
                next.Niveau,
                scope);
            else row = new VPComponentRow(
                null,
                null,
                CreateBlockComponent(),
                0,
                scope);

            // A null next means an empty program: the new row has no Pred and becomes the head at
            // level 0.
            return InsertNewRowBefore(next == null ? null : next.ParentNode, row, next, true);
        }

        /// <summary>
        /// Inserts newRow into an existing tree (parentNode's children) after pred.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="newRow"></param>
        /// <param name="pred"></param>
        /// <returns></returns>
        public VPComponentRow InsertNewRowAfter(
            XVPTreeNode parentNode,
            VPComponentRow newRow,
            VPComponentRow pred,
            bool expand)
        {
            XVPTreeNode next = null;

            if (pred != null)
            {
                VPTreeNodes nodes = parentNode != null ? parentNode.VPNodes : VPNodes;
                // Takes the sibling after pred; GetAt at one past the last index is expected to
                // give null, which means append at the end.
                next = (XVPTreeNode)nodes.GetAt(nodes.IndexOf(pred.HostNode) + 1);
            }
            
            return InsertNewRowBefore(parentNode, newRow, next != null ? next.ComponentRow : null, expand);
        }

        /// <summary>
        /// Inserts newRow into an existing tree (parentNode's children) before next.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="newRow"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public VPComponentRow InsertNewRowBefore(
            XVPTreeNode parentNode,
            VPComponentRow newRow,
            VPComponentRow next,
            bool expand)
        {
            // A row without a predecessor is the start of the program, so the environment's head
            // pointer is updated before the tree insert.
            if (newRow.Pred == null) VPEnvironment.Instance.SetNewHead(newRow);

            InsertInTree(newRow, parentNode, next == null ? null : next.HostNode, expand);

            return newRow;
        }

        /// <summary>
        /// insert into tree
        /// </summary>
        /// <param name="row"></param>
        /// <param name="parentNode"></param>
        /// <param name="pred"></param>
        private void InsertInTree(VPComponentRow row, XVPTreeNode parentNode, XVPTreeNode pred, bool expand)
        {
            // A null pred node inserts at the default position of the node collection.
            if (parentNode == null) VPNodes.Insert(new XVPTreeNode(this, row, expand), pred);
            else parentNode.VPNodes.Insert(new XVPTreeNode(this, row, expand), pred);
        }

        /// <summary>
        /// wraps PlaceholderLogic to create a block placeholder
        /// </summary>
        /// <returns></returns>
        public static VPComponent CreateBlockComponent()
        {
            return new VPComponent(VPEnvironment.Instance.Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK));
        }

        /// <summary>
        /// create a row with block
        /// </summary>
        /// <param name="pred"></param>
        /// <param name="next"></param>
        /// <param name="niveau"></param>
        /// <returns></returns>
        public VPComponentRow CreateBlockRow(VPComponentRow pred, VPComponentRow next, int niveau)
        {
            return new VPComponentRow(pred, next, CreateBlockComponent(), niveau, scope);
        }

        /// <summary>
        /// search pred that has the same nivea as myself
        /// </summary>
        /// <param name="pred"></param>
        /// <param name="niveau"></param>
        /// <returns></returns>
        public VPComponentRow GetPredRowFromPred(VPComponentRow pred, int niveau)
        {
            while (pred != null && pred.Niveau != niveau) pred = pred.Pred;

            return pred;
        }
    }
}
