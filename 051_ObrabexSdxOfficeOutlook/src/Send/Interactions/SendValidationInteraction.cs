/*
 * Holds the callbacks for the outcome of a send validation. Both default to no-ops, so callers can
 * invoke them without setting them first.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Send.Interactions
{
    class SendValidationInteraction
    {
        public Action Validated { get; set; } = () => { };
        public Action Failed { get; set; } = () => { };
    }
}
