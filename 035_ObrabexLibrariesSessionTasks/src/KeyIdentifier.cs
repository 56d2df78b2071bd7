/*
 * Wraps a Guid as a key identifier that compares by value: two instances are equal when their
 * ObjectId values match, and the hash code follows ObjectId. Create supplies a new random Guid,
 * and the operators accept null on either side.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// A unique identifier to identify a key.
    /// </summary>
    [ Serializable() ]
    public class KeyIdentifier
    {
        public static KeyIdentifier Create()
        {
            Guid newGuid = Guid.NewGuid();
            return new KeyIdentifier(newGuid);
        }

        /// <summary>
        /// Settable, so changing it also changes what Equals and GetHashCode return.
        /// </summary>
        public Guid ObjectId { get; set; }

        public KeyIdentifier()
        {
        }
        public KeyIdentifier(Guid keyId)
        {
            this.ObjectId = keyId;
        }

        public override int GetHashCode()
        {
            return this.ObjectId.GetHashCode();
        }

        public override string ToString()
        {
            return "KeyId=" + this.ObjectId.ToString();
        }

        public override bool Equals(object obj)
        {
            KeyIdentifier key = obj as KeyIdentifier;

            if (key == null)
            {
                return false;
            }

            if ((object)this == (object)key)
            {
                return true;
            }

            return this.ObjectId == key.ObjectId;
        }

        /// <summary>
        /// Two nulls are equal, a single null is unequal, and otherwise Equals decides. The casts
        /// to object make the null checks plain reference checks rather than recursive calls to
        /// this operator.
        /// </summary>
        public static bool operator ==(KeyIdentifier block1, KeyIdentifier block2)
        {
            bool block1IsNull = (block1 as object) == null;
            bool block2IsNull = (block2 as object) == null;

            if (block1IsNull && block2IsNull)
            {
                return true;
            }

            if ((!block1IsNull) && (!block2IsNull))
            {
                return block1.Equals(block2);
            }

            return false;
        }

        /// <summary>
        /// Defined as the negation of ==, so both operators agree for null and non-null operands.
        /// </summary>
        public static bool operator !=(KeyIdentifier block1, KeyIdentifier block2)
        {
            return !(block1 == block2);
        }
    }
}
