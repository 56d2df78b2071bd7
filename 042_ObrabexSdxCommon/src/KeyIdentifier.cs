using System;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// Represents an identifier for a cryptographic key used in Obrabex.
    /// </summary>
    [Serializable]
    public class KeyIdentifier
    {
        /// <summary>
        /// The type of key.
        /// </summary>
        public KeyType Type;

        /// <summary>
        /// A unique ID to identify the key.
        /// </summary>
        public Guid ObjectId;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyIdentifier"/> class.
        /// </summary>
        public KeyIdentifier()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyIdentifier"/> class.
        /// </summary>
        /// <param name="type">The type of key.</param>
        /// <param name="keyId">The ID of the key.</param>
        public KeyIdentifier(KeyType type, Guid keyId)
        {
            this.Type = type;
            this.ObjectId = keyId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyIdentifier"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public KeyIdentifier(KeyType type)
            : this(type, Guid.NewGuid())
        {
        }

        /// <summary>
        /// Hashing only ObjectId agrees with Equals, since equal identifiers always share ObjectId.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }

        public override string ToString()
        {
            // The doubled braces produce literal braces, for example "{Type=Media, ID=...}".
            return String.Format("{{Type={0}, ID={1}}}", Type, ObjectId);
        }

        public override bool Equals(object obj)
        {
            KeyIdentifier other = obj as KeyIdentifier;

            if (other == null)
            {
                return false;
            }

            // This check must stay before the type switch, because for kinds other than Media and
            // Container it is the only way Equals returns true. Without it, such an identifier
            // would not equal itself.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.Type != this.Type)
            {
                return false;
            }

            switch (this.Type)
            {
                case KeyType.Media:
                case KeyType.Container:
                    return this.ObjectId == other.ObjectId;
                
                // For any other kind, two distinct instances never compare equal, even with the
                // same Type and ObjectId.
                default:
                    // shouldn't get this far
                    return false;
            }
        }

        public static bool operator ==(KeyIdentifier block1, KeyIdentifier block2)
        {
            // ReferenceEquals is used so that the null checks don't call this operator again and
            // recurse.
            bool block1NullReference = ReferenceEquals(block1, null);
            bool block2NullReference = ReferenceEquals(block2, null);

            if (block1NullReference)
            {
                if (block2NullReference)
                {
                    return true;
                }
            }

            return (block1NullReference == false) && (block2NullReference == false) &&
                   (block1.Equals(block2));
        }

        public static bool operator !=(KeyIdentifier block1, KeyIdentifier block2)
        {
            return !(block1 == block2);
        }
    }
}
