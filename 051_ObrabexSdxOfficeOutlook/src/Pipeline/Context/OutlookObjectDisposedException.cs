/*
 * An exception carrying a message and an optional inner exception, plus the protected constructor
 * that serializable exceptions use for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context;

[Serializable]
internal class OutlookObjectDisposedException : Exception
{
    public OutlookObjectDisposedException(string message) : base(message)
    {
    }

    public OutlookObjectDisposedException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected OutlookObjectDisposedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
