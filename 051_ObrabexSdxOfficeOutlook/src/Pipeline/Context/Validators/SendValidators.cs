/*
 * Ordered collection of send validators, filled through chained WithValidator calls and read back
 * by enumeration in the order they were added.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using System.Collections;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class SendValidators : ISendValidators
    {
        private readonly IList<ISendValidator> _validators = new List<ISendValidator>();

        /// <summary>
        /// Appends without checking for null or duplicates, so adding one validator twice makes it
        /// appear twice.
        /// </summary>
        public SendValidators WithValidator(ISendValidator sendValidator)
        {
            _validators.Add(sendValidator);
            return this;
        }

        public IEnumerator<ISendValidator> GetEnumerator()
        {
            return _validators.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
