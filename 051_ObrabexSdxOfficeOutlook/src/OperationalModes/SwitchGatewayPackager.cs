/*
 * Resolves which DEM to use for an outgoing mail and prompts the user whenever resolution asks for
 * more input. ResolveDem asks the active DEM provider from the service locator to resolve the
 * selection parameters. It then hands the active DEM to the legacy selection strategy, which
 * builds the DemInfo using the sending operation's progress dialog. A tag request or security
 * label request exception leads to a dialog shown through that progress dialog. If the user
 * cancels, OperationCanceledException is thrown; otherwise resolution is retried recursively, so
 * each answered prompt may be followed by another until no more input is requested.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Legacy;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.PackageProcessor;
using System;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    internal sealed class SwitchGatewayPackager : SwitchOutlookPackager
    {
        public SwitchGatewayPackager(IPackagerServices packagerServices, IContainer container, DemInfo demInfo,
            Guid uuid, IEsiSession session, IDialogService dialogService) : base(container, demInfo, uuid, session, dialogService)
        {
            
        }

        /// <summary>
        /// A null strategy makes the null-conditional call return null as the DemInfo. A resolution
        /// error is rethrown as is, so the two catches below handle it when it is a tag or security
        /// label request.
        /// </summary>
        public static DemInfo ResolveDem(IContainer container, DEMSelectionParameters parameters, BackgroundOperation sendingOperation,
            IEsiSession session, IDialogService dialogService, IOpinionTagsCallback option = null)
        {
            try
            {
                // The active DEM from the policy engine; the legacy selection strategy picks its mechanism.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<IActiveDemProvider>().Resolve(parameters)
                    .Match(active => SelectionStrategyFactory.StrategyFor(active)?.GenerateDemInfo(sendingOperation.Progress), error => throw error);
            }
            catch (TagRequestException tagException)
            {
                var cancelled = false;
                // We need to prompt user to select what tags they would like to add to an email
                sendingOperation.Progress.Send(x =>
                {
                    // Null or empty Options shows the password dialog, exactly one option shows
                    // the plain DLP confirmation, and two or more show the dialog with options.
                    if (tagException.Details.Options.EmptyIfNull().Any())
                    {
                        if (tagException.Details.Options.Length == 1)
                        {
                            cancelled = dialogService.ShowDlpMatchesConfirmationDialog(parameters, tagException);
                        }
                        else
                        {
                            cancelled = dialogService.ShowDlpMatchesWithOptionsConfirmationDialog(parameters, tagException);
                        }
                    }
                    else
                    {
                        cancelled = dialogService.ShowMlaPasswordDialog(parameters, tagException);
                    }
                });
                
                if (cancelled)
                {
                    throw new OperationCanceledException("Tag Request Form");
                }

                // Resolves again from the start with the same parameters object that was passed to
                // the dialog; a further request exception prompts again, with no limit on the
                // number of rounds.
                return ResolveDem(container, parameters, sendingOperation, session, dialogService);
            }
            catch (SecurityLabelRequestException securityLabelException)
            {
                var cancelled = false;
                // We need to prompt user to select what classification they would like to add to an email
                sendingOperation.Progress.Send(x =>
                {
                    // Captured matches lead to the encryption prompt and no matches to the
                    // classification dialog; both dialogs receive the session's classification
                    // policy.
                    if (securityLabelException.CapturedMatches.Any())
                    {
                        cancelled = dialogService.ShowEncryptionPrompt(securityLabelException, parameters,
                            session.Policies().GetClassificationPolicy());
                    }
                    else
                    {
                        cancelled = dialogService.ShowClassificationDialog(securityLabelException, parameters,
                            session.Policies().GetClassificationPolicy());
                    }
                });

                if (cancelled)
                {
                    throw new OperationCanceledException("Security Label Form");
                }

                return ResolveDem(container, parameters, sendingOperation, session, dialogService);
            }
        }
    }
}
