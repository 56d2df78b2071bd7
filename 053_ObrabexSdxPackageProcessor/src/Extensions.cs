/*
 * Adds helpers to readers, containers and streams: reading the message body into memory, copying a
 * container and a buffered stream copy.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor
{
    public static class Extensions
    {
        public static MemoryStream GetMessageBodyStream(this IContainerReader reader)
        {
            // Loads the whole default stream of the message body into a MemoryStream rewound to
            // position 0, which the caller owns and must dispose.
            INode messageBodyNode = reader.RootNode.FindChild("messagebody.eml");
            if (messageBodyNode == null) throw new InvalidOperationException("Container does not contain a message body node");

            MemoryStream decodedMessageBody = new MemoryStream();

            using (Stream messageBodyStream = reader.OpenNodeStream(messageBodyNode.NodeId, null))
            {
                messageBodyStream.CopyTo(decodedMessageBody, 64);
                decodedMessageBody.Seek(0, SeekOrigin.Begin);
                return decodedMessageBody;
            }
        }
        public static IContainer Copy(this IContainer source, bool includeStreams)
        {
            // Passes no exchange mechanism and no filter, so every node is copied and stream
            // compression ids stay as they are.
            ContainerCopier copier = new ContainerCopier(source, null);
            return copier.Copy(false, includeStreams);
        }

        public static void CopyTo(this Stream source, Stream destination, int bufferSize) {
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            if (bufferSize <= 0) throw new ArgumentException("Buffer size must be greater than zero");
            byte[] buffer = new byte[bufferSize];
            Int32 count = 0;
            // Reads until Read returns 0 and writes only the bytes actually read in each pass.
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0) {
                destination.Write (buffer, 0, count);
            }
        }
    }
}
