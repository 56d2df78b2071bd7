/*
 * Declares container creation plus adding and removing attachments, where the id returned by an
 * add is what a later remove takes.
 */
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.ProtectionAbstraction.Containers
{
    public interface IContainerCreator
    {
        IContainer CreateContainer();
        uint AddAttachmentToContainer(IContainer container, string temporaryPath, string displayName);

        uint AddAttachmentToContainer(IContainer container, string originalFileLocation, string displayName,
            long? attachmentSize);
        
        bool RemoveAttachmentFromContainer(IContainer container, uint mappedId);
    }
}
