using System;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal static class NodeExtensions
    {
        /// <summary>Calls the callback for the node and every node below it, depth first, until it returns false.</summary>
        public static bool EveryNode(this INode node, Func<INode, object, bool> callback, object state)
        {
            if (!callback(node, state))
                return false;
            var directory = node.ToDirectory();
            if (directory != null)
            {
                foreach (var child in directory.Entries)
                {
                    if (!child.EveryNode(callback, state))
                        return false;
                }
            }
            return true;
        }
    }
}
