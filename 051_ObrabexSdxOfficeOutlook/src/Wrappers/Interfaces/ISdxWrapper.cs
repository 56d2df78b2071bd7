/*
 * Base contract for wrappers: a Guid Id, the wrapped untyped Item and its IMailProperties.
 * WithLifetimeContext takes an IMailComposeContext and returns an ISdxWrapper. The interface
 * extends IDisposable, so owners dispose wrappers when done.
 */
using System;
using System.Runtime.CompilerServices;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    internal interface ISdxWrapper : IDisposable
    {
        Guid Id { get; }

        object Item { get; }

        IMailProperties MailProperties { get; }

        ISdxWrapper WithLifetimeContext(IMailComposeContext mailComposeContext);
    }
}
