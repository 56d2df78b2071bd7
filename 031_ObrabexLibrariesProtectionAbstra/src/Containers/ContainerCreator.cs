/*
 * Creates containers whose root name and media label come from the user's account info, and adds
 * or removes file entries under a container's root. The path-only add overload reads the file's
 * length through the file service, then hands off to the overload that takes an explicit size.
 * Both add overloads return the new node's id, which is the id RemoveAttachmentFromContainer
 * expects.
 */
using System;
using Obrabex.Libraries.FileOperations.Contracts;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.ProtectionAbstraction.Containers
{
    public class ContainerCreator : IContainerCreator
    {
        private readonly IRequireUserAccountInfo _accountInfo;
        private readonly IInfoProvider _infoProvider;
        private readonly IFileService _fileService;
        
        public ContainerCreator(IRequireUserAccountInfo accountInfo, IInfoProvider infoProvider, IFileService fileService)
        {
            _accountInfo = accountInfo;
            _infoProvider = infoProvider;
            _fileService = fileService;
        }

        public IContainer CreateContainer()
        {
            var container = ContainerFactory.Create();
            // The chained assignment gives the root name and the media label the same value.
            container.Root.Name = container.MediaLabel = CommonTools.GetMediaLabel(_accountInfo.UserAccountInfo);
            container.InfoProvider = _infoProvider;
            return container;
        }
        
        public uint AddAttachmentToContainer(IContainer container, string temporaryPath, string displayName)
        {
            uint nodeId = 0;
            // Match sets nodeId only on success; a failed file lookup throws a wrapping exception
            // instead of returning the initial 0.
            _fileService.FileInfo(temporaryPath)
                .Match(info => nodeId = 
                    AddAttachmentToContainer(container, temporaryPath, displayName, info.Length()),
                    (exception) => throw new Exception("Unable to add attachment", exception));
            
            return nodeId;
        }

        
        public uint AddAttachmentToContainer(IContainer container, string originalFileLocation, string displayName, long? attachmentSize)
        {
            var item = container.Root.CreateFile(displayName, true);
            item.AddStream(null, originalFileLocation, container.DefaultContentsAlgorithm);
            // A null size is stored as-is.
            item.LengthUncompressed = attachmentSize;

            return item.NodeId;
        }

        public bool RemoveAttachmentFromContainer(IContainer container, uint mappedId)
        {
            // mappedId is the node id returned when the attachment was added; the delete result is
            // passed straight back.
            return container.Root.DeleteChild(mappedId);
        }
    }
}
