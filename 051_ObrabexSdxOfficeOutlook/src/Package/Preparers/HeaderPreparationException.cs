/*
 * A serializable exception type with the usual four constructors, carrying an optional message and
 * inner cause.
 */
using System;
namespace Obrabex.Sdx.Office.Outlook.Package.Preparers
{
    [Serializable]
    class HeaderPreparationException : Exception
    {
        public HeaderPreparationException()
        {
        }
        public HeaderPreparationException(string message) : base(message)
        {
        }
        public HeaderPreparationException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// The Serializable attribute pattern needs this constructor so the base class can rebuild
        /// the exception from serialized data.
        /// </summary>
        protected HeaderPreparationException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
