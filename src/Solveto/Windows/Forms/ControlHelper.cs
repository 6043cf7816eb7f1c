using System;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    public static class ControlHelper
    {
        /// <summary>
        /// The bottom-most visible node: the last node, then the last child while the node is expanded.
        /// Null when <paramref name="nodes"/> is empty.
        /// </summary>
        public static TreeNode LastNodeExpanded(TreeNodeCollection nodes)
        {
            Logging.ValidateArgumentIsNotNull(nodes, "nodes");

            if (nodes.Count == 0)
                return null;
            TreeNode node = nodes[nodes.Count - 1];
            while (node.IsExpanded && node.LastNode != null)
                node = node.LastNode;
            return node;
        }
    }
}
