/*
 * Resolves relative paths, split on either slash, against the container's node tree, treating "."
 * as staying put and ".." as moving to the parent. FindRelativeDirectory starts at the node's
 * parent and throws when a segment is not a directory. FindNode starts at a file's folder or at a
 * directory itself, returns null when a name is missing and matches names ignoring case.
 */
using System;

using Obrabex.Sdx.Container;

namespace Obrabex.Applications.DocumentViewer
{
	internal static class Extensions
	{
    public static IDirectoryNode FindRelativeDirectory(this INode node, string path)
    {
      // Starting at the parent makes "sub" from a file resolve to a sibling folder; a null or
      // empty path returns that parent.
      var parent = node.Parent;

      var parts = (path ?? string.Empty).Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

      // Going ".." above the root leaves parent null, and a later named segment then throws
      // FormatException.
      foreach (var segment in parts)
        if (segment == ".")
          continue;
        else if (segment == "..")
          parent = parent?.Parent;
        else if ((parent = (parent ?? throw new FormatException("Invalid path")).FindChild(segment) as IDirectoryNode) == null)
          throw new System.IO.DirectoryNotFoundException(path);

      return parent;
    }

    public static INode FindNode(this INode root, string path)
    {
      var nodesNames = path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

      // A path from a file starts at the folder that holds it, so ".." leaves that folder.
      INode current = root is IFileNode ? root.Parent : root;
      foreach (var nodeName in nodesNames)
      {
        if (nodeName.Equals("."))
          continue;
        else if (nodeName.Equals(".."))
        {
          current = current.Parent;
          if (current == null)
            throw new InvalidOperationException("Invalid path");
          continue;
        }

        IDirectoryNode directory = null;
        // A name after a file is looked up in that file's folder, so "doc.pdf/img" finds img
        // beside doc.pdf.
        if (current is IFileNode)
          directory = current.Parent;
        else
          directory = current as IDirectoryNode;

        if (directory == null)
          return null;

        var foundNode = directory.findNode(nodeName);
        if (foundNode == null)
          return null;

        current = foundNode;
      }

      return current;
    }

    private static INode findNode(this IDirectoryNode root, string name)
    {
      foreach (var node in root.Entries)
        if (node.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
          return node;
      return null;
    }

  }
}
