using System;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>
    /// Outlook's conversation index (PidTagConversationIndex, as hex): a 22-byte header for the
    /// thread's first message, then one 5-byte block per reply or forward.
    /// </summary>
    internal sealed class ConversationIndex
    {
        private const int HeaderLength = 22;
        private const int ResponseLength = 5;
        private readonly byte[] _bytes;

        private ConversationIndex(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>The response blocks, oldest first; empty for the first message of a thread.</summary>
        public byte[][] ResponseTimes => Enumerable.Range(0, (_bytes.Length - HeaderLength) / ResponseLength)
            .Select(i => _bytes.Skip(HeaderLength + i * ResponseLength).Take(ResponseLength).ToArray()).ToArray();

        /// <summary>The index of the message this one answers: the same without its last block.</summary>
        public ConversationIndex GetParent() => new ConversationIndex(_bytes.Take(_bytes.Length - ResponseLength).ToArray());

        public override string ToString() => BitConverter.ToString(_bytes).Replace("-", string.Empty);

        public static bool TryParse(string value, out ConversationIndex conversationIndex)
        {
            conversationIndex = null;
            if (string.IsNullOrEmpty(value) || value.Length % 2 != 0 || value.Length / 2 < HeaderLength || (value.Length / 2 - HeaderLength) % ResponseLength != 0)
            {
                return false;
            }

            var bytes = new byte[value.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(value.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
                {
                    return false;
                }
            }

            conversationIndex = new ConversationIndex(bytes);
            return true;
        }
    }
}
