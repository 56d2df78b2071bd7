/*
 * Pairs an item wrapper with an identity Guid generated once when the object is created.
 */
using System;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement
{
    internal class Email
    {
        public Guid Id { get; } = Guid.NewGuid();
        public ISdxWrapper Wrapper { get; set; }
    }
}
