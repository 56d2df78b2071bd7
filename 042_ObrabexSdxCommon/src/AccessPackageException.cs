using System;

namespace Obrabex.Sdx.Common
{
  /// <summary>
  /// Thrown when a problem arises when manipulating Access Packages
  /// </summary>
  [Serializable]
  public class AccessPackageException : Exception
  {
    /// <summary>
    /// Stays at the enum's default value when the message-only constructor is used.
    /// </summary>
    private readonly AccessPackageReason _reason;

    /// <summary>
    /// Get the reason for the Access Package Exception (may be none)
    /// </summary>
    public AccessPackageReason Reason
    {
      get { return _reason; }
    }

    /// <summary>
    /// Constructs an Access Package Exception
    /// </summary>
    /// <param name="message">A human readable version of the exception</param>
    /// <param name="reason">The reason for the exception being thrown, <see cref="AccessPackageReason"/> for more details</param>
    public AccessPackageException(string message, AccessPackageReason reason)
        : this(message)
    {
      _reason = reason;
    }

    /// <summary>
    /// Constructs an Access Package Exception
    /// </summary>
    /// <param name="message">A human readable version of the exception</param>
    public AccessPackageException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Describes the serialisation of this object
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected AccessPackageException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
      // Must read the same "Reason" key that GetObjectData writes; renaming one without the other
      // breaks deserialisation.
      _reason = (AccessPackageReason)info.GetValue("Reason", typeof(AccessPackageReason));
    }

    /// <summary>
    /// The serialisation behaviour of this Exception
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public override void GetObjectData(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
    {
      // Written under the key the serialisation constructor reads back, before the base exception
      // data.
      info.AddValue("Reason", _reason);
      base.GetObjectData(info, context);
    }
  }
}
