/*
 * Reads a decrypted package container. It checks the container's shape, lists and finds entries,
 * extracts them to files, or opens them directly or in a secure viewer. Outcomes are reported as
 * IResultType values.
 */
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Sdx.Container;
using System;
using System.Collections.Generic;
using Obrabex.Libraries.Packages.Common;

namespace Obrabex.Libraries.Packages.Attachments
{
    public interface IContainerReader : IDisposable
    {
        IContainer Container { get; }

        bool IsMessage();

        bool IsComplexStructure();

        INode FindAttachment(uint nodeId);

        IEnumerable<INode> AttachmentList();

        IResultType Extract(uint nodeId, string fileName);

        IResultType ExtractToDirectory(uint nodeId, string outputDirectory);

        IResultType Launch(uint nodeId, string outputDirectory);
        
        IResultType LaunchSecureViewer(uint nodeId, string outputDirectory, string containerPath);
    }
}
