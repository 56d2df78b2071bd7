/*
 * Supplies Outlook's custom ribbon and Backstage UI: GetCustomUI returns embedded ribbon XML for
 * the compose, read and explorer ribbons, and Office then calls the public callbacks here to get
 * labels, images, visibility, enabled and pressed states, and to handle clicks. Most callbacks
 * return null or false until ConfigureServices has stored the session, messenger and settings
 * services and set _init; DisableRibbon turns that flag off again. RibbonLoad hands over the
 * IRibbonUI whose Invalidate makes Office call the callbacks again; Invalidate runs on a
 * RibbonInvalidateMessage from the messenger, and classification clicks invalidate the ribbon
 * directly. Item-specific callbacks resolve the inspector or explorer in the control context to a
 * wrapper through GetActiveItem and then read session status, policies and settings. The cached
 * classification policy is reloaded by IsClassificationsDropDownMenuEnabled and by Invalidate, and
 * the label, image and menu callbacks read that cached copy.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Libraries.Bootstrapper;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.SecureMail.Extensions;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Legacy;
using Obrabex.Sdx.Office.Outlook.Messages;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Core;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Policies;
using Obrabex.Libraries.DemProcessor;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.ServiceConnections.Rbp;
using CommonServiceLocator;
using Obrabex.Libraries.Registrar.ThemeKeys;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.Rbp.Client.Models;
using Switch = Microsoft.Office.Interop.Outlook;
using Obrabex.ControlLibraries.Dialogs.Contracts;

namespace Obrabex.Sdx.Office.Outlook.Views
{
    /// <summary>
    /// Office calls IRibbonExtensibility and the ribbon callbacks through COM, and it finds the
    /// callbacks by the names given in the ribbon XML, so they must stay public and keep the
    /// signatures that markup expects.
    /// </summary>
    [ComVisible(true)]
    public sealed class SwitchRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// One modal is created with the ribbon, and every tasks-processing click reuses it by
        /// calling ShowTransferWindow with the current session.
        /// </summary>
        private readonly FileTransferModal _fileTransfer = new FileTransferModal();

        /// <summary>
        /// These service references stay null until ConfigureServices assigns them, which is why
        /// most callbacks test _init before touching them.
        /// </summary>
        private Obrabex.Libraries.ServiceConnections.Rbp.IClearableCache _rbpTokenCache;
        /// <summary>
        /// Cached copy of the session's classification policy, reloaded by
        /// IsClassificationsDropDownMenuEnabled and by Invalidate. It is null before the first
        /// successful load, and readers treat null as having no labels.
        /// </summary>
        private Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.ClassificationPolicy _classificationPolicy;
        private GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        private Obrabex.Sdx.Office.Outlook.Internal.Interfaces.IPolicyProvider _policyProvider;
        private Microsoft.Office.Core.IRibbonUI _ribbon;
        private Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISignOutLock _signOutLock;
        private Obrabex.Sdx.PackageProcessor.IPackagerServices _packagerServices;
        private Obrabex.Libraries.SessionManagement.IEsiSession _session;
        /// <summary>
        /// True from ConfigureServices until DisableRibbon. It gates most callbacks so that Office
        /// gets null or false instead of a call on an unset service.
        /// </summary>
        private bool _init;
        /// <summary>
        /// Ensures the RibbonInvalidateMessage handler is registered once per instance, however
        /// often ConfigureServices runs.
        /// </summary>
        private bool _isInvalidateRegistered;
        /// <summary>
        /// Only DisableRibbon clears this flag and nothing sets it back, so after that GetCustomUI
        /// supplies no markup for ribbons Office loads later.
        /// </summary>
        private bool _ribbonEnabled = true;
        private IEsiRegistry _esiRegistry;
        private IDialogLauncher _dialogLauncher;
        private IOutlookJourney _outlookJourney;
        private Obrabex.Libraries.Configuration.PolicySettings.IRibbonSettings _ribbonSettings;
        private Obrabex.Libraries.Configuration.PolicySettings.IPreventSettings _preventSettings;
        private Obrabex.Libraries.Configuration.PolicySettings.ILftSettings _lftSettings;
        private Obrabex.Libraries.Configuration.PolicySettings.IGatewaySettings _gatewaySettings;

        /// <summary>
        /// Tells OnPreviewAction which preview-pane handler receives an overridden Reply, Reply All
        /// or Forward command.
        /// </summary>
        internal enum PreviewAction
        {
            Reply,
            ReplyAll,
            Forward
        }

        /// <summary>
        /// Must run before the callbacks can return real values, because it stores every service
        /// they read and sets _init. A second call replaces the services but does not register the
        /// invalidate handler again.
        /// </summary>
        internal void ConfigureServices(
            IPackagerServices packagerServices,
            ISignOutLock signOutLock,
            IEsiSession session,
            IMessenger messenger,
            IPolicyProvider policyProvider,
            IDialogLauncher dialogLauncher,
            IEsiRegistry esiRegistry,
            IOutlookJourney outlookJourney,
            IClearableCache rbpTokenCache,
            Obrabex.Libraries.Configuration.PolicySettings.IPreventSettings preventSettings,
            Obrabex.Libraries.Configuration.PolicySettings.IRibbonSettings ribbonSettings,
            Obrabex.Libraries.Configuration.PolicySettings.ILftSettings lftSettings,
            Obrabex.Libraries.Configuration.PolicySettings.IGatewaySettings gatewaySettings)
        {
            _outlookJourney = outlookJourney;
            _session = session;
            _signOutLock = signOutLock;
            _packagerServices = packagerServices;
            _messenger = messenger;
            _policyProvider = policyProvider;
            _esiRegistry = esiRegistry;
            _dialogLauncher = dialogLauncher;
            _rbpTokenCache = rbpTokenCache;

            // Setting _init turns the callbacks on. A ConfigureServices call after DisableRibbon
            // turns them on again, even though _ribbonEnabled stays false and GetCustomUI keeps
            // returning null.
            _init = true;
            _ribbonSettings = ribbonSettings;
            _preventSettings = preventSettings;
            _lftSettings = lftSettings;
            _gatewaySettings = gatewaySettings;

            if (!_isInvalidateRegistered)
            {
                // Any component can send RibbonInvalidateMessage on this messenger to make Office
                // re-query every callback through Invalidate, which also reloads the
                // classification policy first.
                _messenger.Register<RibbonInvalidateMessage>(
                    this,
                    msg => { Invalidate(); });
                _isInvalidateRegistered = true;
            }
        }

        /// <summary>
        ///     Gets the XML content for a ribbon
        /// </summary>
        /// <param name="ribbonId">The ribbon ID.</param>
        /// <returns>The XML content for the ribbon.</returns>
        public string GetCustomUI(string ribbonId)
        {
            // Returning null tells Office there is no customisation for that ribbon ID, so a
            // disabled ribbon adds nothing to windows opened later.
            if (!_ribbonEnabled)
            {
                return null;
            }

            // Each supported ribbon ID maps to one embedded XML resource, and any other ID gets
            // null. GetResourceText also enables version-dependent blocks in the resource before
            // it is returned.
            switch (ribbonId)
            {
                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("Obrabex.Sdx.Office.Outlook.Views.SwitchRibbon.Mail.Compose.xml");
                case "Microsoft.Outlook.Mail.Read":
                    return GetResourceText("Obrabex.Sdx.Office.Outlook.Views.SwitchRibbon.Mail.Read.xml");
                case "Microsoft.Outlook.Explorer":
                    return GetResourceText("Obrabex.Sdx.Office.Outlook.Views.SwitchRibbon.Explorer.xml");
            }

            return null;
        }

        /// <summary>
        ///     Disables the ribbon
        /// </summary>
        public void DisableRibbon()
        {
            _ribbonEnabled = false;
            _init = false;
        }

        /// <summary>
        ///     Invoked by Outlook when the ribbon is initially created.
        /// </summary>
        /// <param name="ribbonUi">Reference to the ribbon.</param>
        public void RibbonLoad(IRibbonUI ribbonUi)
        {
            // Keeps the handle that Invalidate and OnClassificationsDropDownMenuItemClick use.
            // Until Office calls this, _ribbon is null and Invalidate's null-conditional call does
            // nothing.
            _ribbon = ribbonUi;
        }

        /// <summary>
        ///     Determines whether [is mail pane buttons enabled] [the specified control].
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns>
        ///     <c>true</c> if [is mail pane buttons enabled] [the specified control]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSwitchRibbonEnabled(IRibbonControl control)
        {
            // The group is enabled when at least one of its four features is available for the
            // current item. It stays off before configuration, when no item wraps, and when the
            // item opts out.
            if (!_init)
            {
                return false;
            }

            try
            {
                var isSwitchEnabled = false;
                var item = GetActiveItem(control.Context);
                
                // A per-item opt-out disables the whole group before any session or policy check
                // runs.
                if (item is ISdxItemWrapper itemWrapper && itemWrapper.SwitchDisabledForItem)
                {
                    return false;
                }
                
                if (item != null)
                {
                    // The first three checks ignore their control argument, so passing null is
                    // harmless. The order matters: IsClassificationsDropDownMenuEnabled reloads
                    // _classificationPolicy, and IsRestrictionsButtonEnabled then reads that fresh
                    // copy. With ||, later checks run only while the earlier ones return false.
                    isSwitchEnabled = IsClassificationsDropDownMenuEnabled(null)
                                      || IsRestrictionsButtonEnabled(null)
                                      || IsLargeFileButtonVisible(null)
                                      || IsRbpComposeButtonVisible(control);
                }

                return isSwitchEnabled;
            }
            catch (Exception e)
            {
                // An exception from COM or the session is traced, and the group is then reported
                // as disabled.
                System.Diagnostics.Trace.WriteLine(ExceptionDumper.Dump(e));
            }

            return false;
        }

        /// <summary>
        /// The properties group is enabled when the sent-packages button is visible, tasks are
        /// pending, or the sign-in button is visible. Any exception reports the group as disabled.
        /// </summary>
        public bool IsPropertiesGroupEnabled(IRibbonControl control)
        {
            try
            {
                if (!_init) return false;

                return IsPropertiesButtonVisible(control) ||
                       IsTasksProcessingButtonEnabled(control) ||
                       IsSignInButtonVisible(control);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #region SignInGroup button methods
        /// <summary>
        /// Gets the label of the OnSignInButtonClick control.
        /// </summary>
        public string GetSignInButtonLabel(IRibbonControl control)
        {
            // Text is looked up by key in FileReaderCache.ObrabexFileReader. Returning null before
            // configuration leaves the control without a label.
            return _init ? FileReaderCache.ObrabexFileReader["OutlookAddinSignIntoProduct"] : null;
        }

        /// <summary>
        /// Determines whether the OnSignInButtonClick is enabled
        /// </summary>
        /// <param name="control">The control.</param> 
        /// <returns>
        ///   <c>true</c> if [is switch button enabled] [the specified control]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSignInButtonEnabled(IRibbonControl control)
        {
            if (!_init)
            {
                return false;
            }
            // Enabled only when the session is connected and not currently connecting. For
            // example, with IsConnecting true the button is disabled even if IsConnected is also
            // true. SessionStatus() is read separately for each condition.
            return !_session.SessionStatus().IsConnecting &&_session.SessionStatus().IsConnected;
        }

        /// <summary>
        /// Determines whether the sign in button is visible.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the sign in button is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSignInButtonVisible(IRibbonControl control)
        {
            // The button is visible only while the session is not signed in, so it disappears once
            // sign-in succeeds and the ribbon is invalidated.
            return _init && !_session.SessionStatus().IsSignedIn;
        }

        /// <summary>
        /// Gets the image for the OnSignInButtonClick.
        /// </summary>
        public Image GetSignInButtonImage(IRibbonControl control)
        {
            return Properties.Resources.switch_logo;
        }

        /// <summary>
        /// Gets the ScreenTip for the OnSignInButtonClick.
        /// </summary>
        public string GetSignInButtonScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["OutlookAddinSignIntoProduct"] : null;
        }

        /// <summary>
        /// Gets the SuperTip for the OnSignInButtonClick.
        /// </summary>
        public string GetSignInButtonSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["OutlookAddinSignIntoProductDescription"] : null;
        }

        /// <summary>
        /// Raised when the user clicks the OnSignInButtonClick control.
        /// </summary>
        public void OnSignInButtonClick(IRibbonControl control)
        {
            // Records the journey event, then starts authentication with the primary mailbox SMTP
            // address, or with an empty string when that address cannot be resolved.
            _outlookJourney.AuthenticationButtonInRibbonPressed();
            _session.Perform().Authentication(AddressBook.GetPrimaryMailboxSmtp().ValueOrDefault(() => string.Empty));
        }
        #endregion
        #region Classifications drop down menu methods

        /// <summary>
        /// Gets the label for the classifications drop down menu.
        /// </summary>
        public string GetClassificationsDropDownMenuLabel(IRibbonControl control)
        {
            // Resolves the label shown for the item's classification id. It returns null before
            // configuration, an empty string when there is no policy, no item or no matching
            // label, and otherwise the formatted label name.
            if (!_init) return null;

            var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();
            
            if (_classificationPolicy == null)
            {
                return string.Empty;
            }

            if (item != null)
            {
                // The lookup compares label ids with Equals against the id stored on the wrapped
                // item.
                var classification =
                    _classificationPolicy.Labels.FirstOrDefault(l => l.Id.Equals(item.ClassificationId));

                if (classification != null)
                {
                    return OtherExtensions.GetFormattedLabel(classification.Name);
                }

                // If the item has a non-empty id that matches no label, the item refreshes its
                // default classification id and the lookup is tried once more. For example, an id
                // that is missing from the policy is refreshed, and if the new id matches a label,
                // that label's name is shown; otherwise the result is empty.
                if (!OutlookExtensions.IsNullOrEmpty(item.ClassificationId))
                {
                    item.RefreshDefaultSecurityClassificationId();
                    classification = _classificationPolicy.Labels.FirstOrDefault(l => l.Id.Equals(item.ClassificationId));
                    if(classification != null)
                    {
                        return OtherExtensions.GetFormattedLabel(classification.Name);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines whether the classifications drop down menu is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the classifications drop down menu is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsClassificationsDropDownMenuEnabled(IRibbonControl control)
        {
            // This enabled check also loads the policy into _classificationPolicy on every call,
            // and the label, image and menu callbacks depend on that. The menu is enabled when at
            // least one label is marked ShowInEmailClient.
            if (!_init) return false;
            if (!_session.SessionStatus().IsSignedIn) return false;

            _classificationPolicy = _session.Policies().GetClassificationPolicy();

            if (_classificationPolicy != null)
            { 
                return _classificationPolicy.Labels.Any(classification => classification.ShowInEmailClient);
            }
            return false;
        }

        /// <summary>
        /// Gets the image for the classifications drop down button.
        /// </summary>
        public Image GetClassificationsDropDownMenuImage(IRibbonControl control)
        {
            // Returns null before configuration or without a policy. It returns the matching
            // label's Icon32 image when the item's id matches, which can itself be null if the
            // icon data is empty. Otherwise, including when there is no item, it returns the
            // default lock image.
            if (_classificationPolicy == null || !_init) return null;

            var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();
            if (item != null)
            {
                var classification = _classificationPolicy.Labels.FirstOrDefault(l => l.Id.Equals(item.ClassificationId));
                if (classification != null)
                {
                    return LoadIcon(classification.Icon32);
                }
            }

            return Properties.Resources.document_lock;
        }

        /// <summary>
        /// Turns stored icon bytes into a Bitmap. A null or empty array gives null, so that label
        /// shows no image.
        /// </summary>
        private Bitmap LoadIcon(byte[] data)
        {
            if (data == null || !data.Any())
            {
                return null;
            }

            using (var stream = new MemoryStream(data))
            {
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Gets the ScreenTip for the classifications drop down menu.
        /// </summary>
        public string GetClassificationsDropDownScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonClassificationDropDownMenuScreenTip"] : null;
        }

        /// <summary>
        /// Gets the SuperTip for the classifications drop down menu.
        /// </summary>
        public string GetClassificationsDropDownSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonClassificationDropDownMenuSuperTip"] : null;
        }

        /// <summary>
        /// Gets the content of the user defined drop sub menu items for each classification.
        /// </summary>
        public string GetClassificationsSubMenuContent(IRibbonControl control)
        {
            // Builds the nested menu for one top-level group, the one whose key equals
            // control.Tag. Only visible labels are grouped, groups with a single label are
            // skipped, and labels for which IsRootLabel is true are left out. For example, three
            // visible labels sharing a top-level name that equals the Tag, one of them a root,
            // give a menu with two buttons.
            var classificationsParts = _classificationPolicy.Labels
                .Where(classification => classification.ShowInEmailClient)
                .GroupBy(x => x.Name.GetTopLevelName()).ToArray();

            // Office accepts dynamic menu content only when its elements are in the custom UI
            // namespace, so every element is built in this namespace.
            var ns = (XNamespace)"http://schemas.microsoft.com/office/2006/01/customui";
            var root = new XElement(ns + "menu");

            // Large item size makes Office show the bigger menu items, which display the item
            // description alongside the label.
            root.Add(new XAttribute("itemSize", "large"));

            foreach (var part in classificationsParts.Where(part => part.Count() > 1).Where(part => part.Key == control.Tag))
            {

                foreach (var label in part.Where(p => !p.IsRootLabel()))
                {
                    root.Add(label.ToDropdownButton(ns));
                }
            }

            return root.ToString();
        }

        /// <summary>
        /// Gets the content of the user defined drop down button items for each classification.
        /// </summary>
        public string GetClassificationsDropDownMenuContent(IRibbonControl control)
        {
            // Builds the top-level classification menu with one entry per top-level name, in
            // first-occurrence order of the policy's labels, since GroupBy keeps that order. It
            // returns an empty string before configuration or without a policy.
            if (_classificationPolicy == null || !_init) return string.Empty;

            var classificationsParts = _classificationPolicy.Labels
                .Where(classification => classification.ShowInEmailClient)
                .GroupBy(x => x.Name.GetTopLevelName()).ToArray();

            var ns = (XNamespace)"http://schemas.microsoft.com/office/2006/01/customui";
            var root = new XElement(ns + "menu");

            root.Add(new XAttribute("itemSize", "large"));

            foreach (var part in classificationsParts)
            {
                // A group with more than one label whose first label is a root becomes a dynamic
                // menu built by ToDynamicMenu. Any other group adds only its first label as a
                // button, so a lone label becomes a plain button.
                if (part.Count() > 1 && part.First().IsRootLabel())
                {
                    var menuItem = part.First().ToDynamicMenu(ns);
                    root.Add(menuItem);
                }
                else
                {
                    root.Add(part.First().ToDropdownButton(ns));
                }
            }
            return root.ToString();
        }

        /// <summary>
        /// Gets the label for a classification drop down menu item.
        /// </summary>
        public string OnClassificationsDropDownMenuGetItemLabel(IRibbonControl control)
        {
            if (_classificationPolicy == null || !_init) return string.Empty;

            // Menu control ids carry one leading character before the label id, and Substring(1)
            // removes it before matching. A missing label gives an empty string.
            var label = _classificationPolicy.Labels
                .FirstOrDefault(l => l.Id.Equals(control.Id.Substring(1)));

            if (label == null)
            {
                return string.Empty;
            }

            return label.Name;
        }

        /// <summary>
        /// Gets the description for a classification drop down menu item.
        /// </summary>
        public string OnClassificationsDropDownMenuGetItemDescription(IRibbonControl control)
        {
            if (_classificationPolicy == null || !_init) return string.Empty;

            // Uses the same one-character id prefix as the item label lookup, but returns the
            // label's description. A missing label gives an empty string.
            var label = _classificationPolicy.Labels
                .FirstOrDefault(l => l.Id.Equals(control.Id.Substring(1)));

            if (label == null)
            {
                return string.Empty;
            }

            return label.Description;
        }

        /// <summary>
        /// Gets the image for a classification drop down menu item.
        /// </summary>
        public Image OnClassificationsDropDownMenuGetItemImage(IRibbonControl control)
        {
            if (_classificationPolicy == null || !_init) return null;

            // Derives the label id with GetRootID rather than Substring(1). An unmatched id falls
            // back to the default lock image.
            var controlId = control.GetRootID();

            var label = _classificationPolicy.Labels
                .FirstOrDefault(l => l.Id.Equals(controlId));

            if (label == null)
            {
                return Properties.Resources.document_lock;
            }

            return FormTools.LoadIcon(label.Icon32);
        }

        /// <summary>
        /// Raised when the user clicks a classification drop down menu item.
        /// </summary>
        public void OnClassificationsDropDownMenuItemClick(IRibbonControl control)
        {
            // Stores the chosen label id (the control id minus its first character) on the wrapped
            // item and records it in the item's analytics entry. It then invalidates the ribbon
            // whether or not an item was found, so the label and image callbacks read the new id.
            var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();

            if (item != null)
            {
                var id = control.Id.Substring(1);
                item.ClassificationId = id;

                AnalyticsContext.SessionEntry(item.Item).Classification(item.ClassificationId);
            }

            _ribbon.Invalidate();
        }
        #endregion
        #region Message restrictions button methods

        /// <summary>
        /// Gets the label for the message restrictions button.
        /// </summary>
        public string GetRestrictionsButtonLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonRestrictionsButtonLabel"] : null;
        }

        /// <summary>
        /// Determines whether the message restrictions button is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the message restrictions button is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRestrictionsButtonEnabled(IRibbonControl control)
        {
            if (!_init) return false;

            // The policy is read from the cache that IsClassificationsDropDownMenuEnabled fills,
            // and a missing policy counts as restrictions turned off. The button needs the ribbon
            // setting on, a signed-in session and a policy that shows restrictions.
            bool restrictionsDisabled = _classificationPolicy == null || !_classificationPolicy.ShowRestrictions;

            bool showRestrictionsButton= (bool) _ribbonSettings.OutlookRestrictionsButton;
            return showRestrictionsButton && _session.SessionStatus().IsSignedIn &&
                   !restrictionsDisabled;
        }

        /// <summary>
        /// Gets the image for the message restrictions button.
        /// </summary>
        public Image GetRestrictionsButtonImage(IRibbonControl control)
        {
            return _init ? Properties.Resources.message_restrictions : null;
        }

        /// <summary>
        /// Gets the ScreenTip for the message restrictions button.
        /// </summary>
        public string GetRestrictionsButtonScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonRestrictionsButtonScreenTip"] : null;
        }

        /// <summary>
        /// Gets the SuperTip for the message restrictions button.
        /// </summary>
        public string GetRestrictionsButtonSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonRestrictionsButtonSuperTip"] : null;
        }

        /// <summary>
        /// Raised when the user clicks the message restrictions button.
        /// </summary>
        public void OnRestrictionsButtonClick(IRibbonControl control)
        {
            // The dialog opens only for a wrapped item; without one the click does nothing.
            var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();

            if (item != null)
            {
                ServiceLocator.Current.GetInstance<IDialogMessageCoordinator>().ShowMessageRestrictions(item);
            }
        }
        #endregion
        #region Sent packages button methods
        /// <summary>
        /// Gets the label for the OnPropertiesButtonClick button.
        /// </summary>
        public string GetPropertiesButtonLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonSentPackagesButtonLabel"] : null;
        }

        /// <summary>
        /// Determines whether the OnPropertiesButtonClick button is visible.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnPropertiesButtonClick button is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPropertiesButtonVisible(IRibbonControl control)
        {
            // The sent-packages button is visible only when configured, with an operational mode,
            // the ribbon setting on and the session signed in. An account whose roles include the
            // shared-account role claim tested below hides it. A NullReferenceException anywhere
            // in the chain also hides it.
            try
            {
                if (!_init || Globals.SwitchAddin.OperationalMode == null)
                {
                    return false;
                }
                if ((bool)_ribbonSettings.OutlookSentPackagesButton)
                {
                    if (_session.SessionStatus().IsSignedIn)
                    {
                        if (_session.Policies().UserAccountInfo is { Roles: not null } accountInfo &&
                            accountInfo.Roles.Contains(
                                "http://sdx.obrabex.com/identity/v1/claims/role/sharedAccount"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the OnPropertiesButtonClick button is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnPropertiesButtonClick button is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPropertiesButtonEnabled(IRibbonControl control)
        {
            // Enabled depends only on the connection, separately from the visibility rules above.
            if (!_init) return false;

            return _session.SessionStatus().IsConnected;
        }

        /// <summary>
        /// Gets the image for the OnPropertiesButtonClick button.
        /// </summary>
        public Image GetPropertiesButtonImage(IRibbonControl control)
        {
            return Properties.Resources.package_view;
        }

        /// <summary>
        /// Gets the ScreenTip for the OnPropertiesButtonClick button.
        /// </summary>
        public string GetPropertiesButtonScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonSentPackagesScreenTip"] : null;
        }

        /// <summary>
        /// Gets the SuperTip for the OnPropertiesButtonClick button.
        /// </summary>
        public string GetPropertiesButtonSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonSentPackagesSuperTip"] : null;
        }

        /// <summary>
        /// Raised when the user clicks the OnPropertiesButtonClick button.
        /// </summary>
        public void OnPropertiesButtonClick(IRibbonControl control)
        {
            // When the local-machine feature toggle is on, the in-product dialog opens; a missing
            // toggle value counts as off. Otherwise a non-empty sent-packages URL is opened
            // through Process.Start. With neither, the click does nothing.
            if (_esiRegistry.LocalMachineSwitch().FeatureToggle.SentPackageIsEnabled.ValueOrDefault(()=> false))
            {
                _dialogLauncher.ShowSentPackagesDialog();
            }
            else if (!string.IsNullOrEmpty(_packagerServices.GetSentPackagesUrl()))
            {
                Process.Start(_packagerServices.GetSentPackagesUrl());
            }
        }
        #endregion
        #region Version button methods

        /// <summary>
        /// Raised when the user clicks the OnPropertiesButtonClickInline button.
        /// </summary>
        public void OnPropertiesButtonClickInline(IRibbonControl control)
        {
            // Same choice as OnPropertiesButtonClick, between the sent-packages dialog and the
            // sent-packages URL, for the callback named by the inline ribbon markup.
            if (_esiRegistry.LocalMachineSwitch().FeatureToggle.SentPackageIsEnabled.ValueOrDefault(() => false))
            {
                _dialogLauncher.ShowSentPackagesDialog();
            }
            else if (!string.IsNullOrEmpty(_packagerServices.GetSentPackagesUrl()))
            {
                Process.Start(_packagerServices.GetSentPackagesUrl());
            }
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string GetProductName(IRibbonControl control)
        {
            // Returns null before configuration; afterwards it returns the product name from the
            // string table.
            return _init ? FileReaderCache.ObrabexFileReader["ProductName"] : null;
        }
        #endregion
        #region LFT Mode 1 Button methods

        /// <summary>
        /// Shown only in drag-and-drop LFT mode with the large-file bar setting on. There is no
        /// _init check; before ConfigureServices, _lftSettings is null, and the resulting exception
        /// is caught and gives false.
        /// </summary>
        public bool IsLftMode1Visible(IRibbonControl control)
        {
            try
            {
                return _lftSettings.IsLftModeDragAndDrop() && (bool)_lftSettings.LargeFileBar;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public string GetLftMode1Label1(IRibbonControl control)
        {
            try
            {
                // The spaces on each side pad the text inside the ribbon label. A failed lookup
                // gives an empty label.
                return " " + FileReaderCache.ObrabexFileReader["OutlookAddinLftMode1Label1"] + " ";
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public string GetLftMode1Label2(IRibbonControl control)
        {
            try
            {
                // Padded with a space on each side like the first label. A failed lookup gives an
                // empty label.
                return " " + FileReaderCache.ObrabexFileReader["OutlookAddinLftMode1Label2"] + " ";
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public string GetLftMode1Label3(IRibbonControl control)
        {
            // Takes the total attachment size of the current item. The size is 0 when there is no
            // item, when it does not implement IAttachments, or when it has no attachments view
            // model. CommonTools.GetFormattedSize formats it, and the result is padded like the
            // other labels.
            long size = (GetActiveItem(control.Context).As<ISdxItemWrapper>() as IAttachments)?.AttachmentsViewModel?.TotalSize ?? 0;
            return " " + CommonTools.GetFormattedSize(size) + " ";
        }

        public string GetLftMode1LabelSuperTip(IRibbonControl control)
        {
            try
            {
                // Returns null before configuration, and an empty string if the lookup throws.
                return !_init ? null : FileReaderCache.ObrabexFileReader["OutlookAddinLftMode1LabelSuperTip"];
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public string GetLftMode1LabelScreenTip(IRibbonControl control)
        {
            try
            {
                // Returns null before configuration, and an empty string if the lookup throws.
                return !_init ? null : FileReaderCache.ObrabexFileReader["OutlookAddinLftMode1LabelScreenTip"];
            }
            catch (Exception e)
            {
                return "";
            }
        }
        #endregion
        #region LFT Button methods

        /// <summary>
        /// Gets the label for the OnLargeFileButtonClick button.
        /// </summary>
        public string GetLargeFileButtonLabel(IRibbonControl control)
        {
            // Returns null before configuration; afterwards it returns the large-file button label
            // from the string table.
            return _init ? FileReaderCache.ObrabexFileReader["RibbonLargeFileButtonLabel"] : null;
        }

        /// <summary>
        /// Determines whether the OnLargeFileButtonClick button is visible.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnLargeFileButtonClick button is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLargeFileButtonVisible(IRibbonControl control)
        {
            try
            {
                if (!_init) return false;
                // Requires the gateway to support large file transfer and LFT to be in full
                // side-bar mode before any session state is read.
                if (!_gatewaySettings.SupportsLargeFileTransfer() || !_lftSettings.IsLftModeFullSideBar()) return false;

                // The button also needs a signed-in session whose DEM policy has a mechanism
                // configured with ServerUpload_DEMConfiguration. A null policy set or DEM policy
                // makes the whole expression null, and null != null then gives false.
                return _session.SessionStatus().IsSignedIn && _session.Policies()?.GetDemPolicy()?.Mechanisms
                    .FirstOrDefault(m => m.Configuration is ServerUpload_DEMConfiguration) != null;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the OnLargeFileButtonClick button is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnLargeFileButtonClick button is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLargeFileButtonEnabled(IRibbonControl control)
        {
            // The result is discarded, but GetActiveItem can call OnNewInspector for an inspector
            // whose item has no wrapper yet, so this check can set up the wrapper. Enabled then
            // simply mirrors visibility.
            GetActiveItem(control.Context);
            return IsLargeFileButtonVisible(control);
        }
        /// <summary>
        /// Gets the image for the OnLargeFileButtonClick button.
        /// </summary>
        public Image GetLargeFileButtonImage(IRibbonControl control)
        {
            return Properties.Resources.large_file_transfer;
        }

        /// <summary>
        /// Gets the ScreenTip for the OnLargeFileButtonClick button.
        /// </summary>
        public string GetLargeFileButtonScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonLargeFileButtonScreenTip"] : null;
        }

        /// <summary>
        /// Gets the SuperTip for the OnLargeFileButtonClick button.
        /// </summary>
        public string GetLargeFileButtonSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonLargeFileButtonSuperTip"] : null;
        }


        /// <summary>
        /// Determines if the OnLargeFileButtonClick button is pressed.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the OnLargeFileButtonClick button is pressed; otherwise, <c>false</c>.
        /// </returns>
        public bool GetLargeFileButtonPressed(IRibbonControl control)
        {
            // The button is pressed when the current large-file form is both visible and active.
            // On each call the side form is also given the messenger from the service locator, and
            // a failure there does not stop the pressed state from being returned.
            var lftForm = Globals.SwitchAddin.LargeFileTransferForms?.GetCurrentForm();
            try
            {
                if (lftForm is LftMailItemSide lftSide)
                {
                    lftSide.Messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                }
            }
            catch (Exception ex)
            {
            }
            return lftForm?.Visible == true && lftForm.Active;
        }


        /// <summary>
        /// Raised when the user clicks the OnLargeFileButtonClick button.
        /// </summary>
        public void OnLargeFileButtonClick(IRibbonControl control, bool flip)
        {
            // Sends the item's Guid and the toggle state to listeners through the messenger.
            // Without an active wrapped item nothing is sent.
            Guid? id = GetActiveItem(control.Context)?.Id;

            if (id != null)
            {
                _messenger.Send(
                    new LftVisibilityChangeMessage(new LftVisibilityEvent((Guid) id, flip)));
            }
        }
        #endregion

        #region RBP button methods
        /// <summary>
        /// Reports None when there is no item, when the item does not implement
        /// IRiskBasedProtection, or when it has no view model. The label, enabled, image and
        /// SuperTip callbacks all derive from this value.
        /// </summary>
        private OpinionRiskLevel GetOpinionRiskLevel(IRibbonControl control)
        {
            return GetActiveItem(control.Context).As<IRiskBasedProtection>()?.RiskBasedProtectionViewModel?.RiskLevel ?? OpinionRiskLevel.None;
        }

        /// <summary>
        /// Gets the label for the OnRbpComposeButtonClick button.
        /// </summary>
        public string GetRbpComposeButtonLabel(IRibbonControl control)
        {
#pragma warning disable IDE0059 // Value assigned to symbol is never used
            try
            {
                var riskLevel = GetOpinionRiskLevel(control);

                // The string key is built from the enum name. For example, Medium gives
                // "RibbonRiskMediumButtonLabel" and None gives "RibbonRiskNoneButtonLabel". A
                // failed lookup gives an empty label.
                return FileReaderCache.ObrabexFileReader[$"RibbonRisk{riskLevel}ButtonLabel"];
            }
            catch (Exception ex)
            {
                return "";
            }
#pragma warning restore IDE0059 // Value assigned to symbol is never used
        }

        /// <summary>
        /// Determines whether the OnRbpComposeButtonClick button is visible.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnRbpComposeButtonClick button is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRbpComposeButtonVisible(IRibbonControl control)
        {
            try
            {
                // Visible when the prevent setting is on and a risk-based protection server is
                // configured. A null provider yields null, which IsNullOrEmpty treats as no
                // server. Any exception hides the button.
                return (bool)_preventSettings.OutlookRbpButton && !string.IsNullOrEmpty(_policyProvider?.GetRiskBasedProtectionServer());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the OnRbpComposeButtonClick button is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the OnRbpComposeButtonClick button is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRbpComposeButtonEnabled(IRibbonControl control)
        {
            // The button is enabled only once the item has a risk level other than None.
            return GetOpinionRiskLevel(control) != OpinionRiskLevel.None;
        }

        /// <summary>
        /// Gets the image for the OnRbpComposeButtonClick button.
        /// </summary>
        public Image GetRbpComposeButtonImage(IRibbonControl control)
        {
            // Low, Medium and High each have their own shield image. None and any other value show
            // the inactive shield.
            var riskLevel = GetOpinionRiskLevel(control);
            switch (riskLevel)
            {
                case OpinionRiskLevel.Low:
                    return Properties.Resources.rbp_shield_low;
                case OpinionRiskLevel.Medium:
                    return Properties.Resources.rbp_shield_medium;
                case OpinionRiskLevel.High:
                    return Properties.Resources.rbp_shield_high;
                default:
                    return Properties.Resources.rbp_shield_inactive;
            }
        }

        /// <summary>
        /// Gets the ScreenTip for the OnRbpComposeButtonClick button.
        /// </summary>
        public string GetRbpComposeButtonScreenTip(IRibbonControl control)
        {
            return FileReaderCache.ObrabexFileReader["RibbonRiskButtonScreenTip"];
        }

        /// <summary>
        /// Gets the SuperTip for the OnRbpComposeButtonClick button.
        /// </summary>
        public string GetRbpComposeButtonSuperTip(IRibbonControl control)
        {
            var riskLevel = GetOpinionRiskLevel(control);
            // The key follows the label pattern. For example, High gives
            // "RibbonRiskHighButtonSuperTip".
            return FileReaderCache.ObrabexFileReader[$"RibbonRisk{riskLevel}ButtonSuperTip"];
        }

        /// <summary>
        /// Determines if the OnRbpComposeButtonClick button is pressed.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the OnRbpComposeButtonClick button is pressed; otherwise, <c>false</c>.
        /// </returns>
        public bool GetRbpComposeButtonPressed(IRibbonControl control)
        {
            // Follows the same pattern as the large-file pressed state: the messenger is injected
            // into the side form, and the button is pressed only while that form is visible and
            // active.
            var rbpForm = Globals.SwitchAddin.RbpComposeSideRegion?.GetCurrentForm();
            try
            {
                if (rbpForm is RbpSideRegion rbpSide)
                {
                    rbpSide.Messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();
                }
            }
            catch (Exception ex)
            {
            }
            return rbpForm?.Visible == true && rbpForm.Active;
        }

        /// <summary>
        /// Raised when the user clicks the OnRbpComposeButtonClick button.
        /// </summary>
        public void OnRbpComposeButtonClick(IRibbonControl control, bool flip)
        {

            // Uses the risk view model's Id rather than the item's Id. Without a view model
            // nothing is sent.
            Guid? id = GetActiveItem(control.Context).As<IRiskBasedProtection>()?.RiskBasedProtectionViewModel?.Id;

            if (id != null)
            {
                _messenger.Send(
                    new RbpVisibilityChangeMessage(new RbpVisibilityEvent((Guid)id, flip)));
            }
        }
        #endregion

        #region TasksProcessingGroup button methods

        /// <summary>
        /// Gets the label of the OnTasksProcessingButtonClick control.
        /// </summary>
        public string GetTasksProcessingButtonLabel(IRibbonControl control)
        {
            // Returns an empty label without an operational mode, without a signed-in session, or
            // when the session has no tasks.
            if (Globals.SwitchAddin.OperationalMode == null)
            {
                return string.Empty;
            }

            if (!(_session.SessionStatus().IsSignedIn && _session.Policies().TaskInformation.Any()))
            {
                return string.Empty;
            }

            // Tasks of type OutlookLft are left out of the counts. The image and enabled callbacks
            // look at every task.
            var pendingTasks = _session.Policies().TaskInformation.Where(e => e.TaskType != TaskTypes.OutlookLft).ToArray();

            // Failed tasks take priority over pending ones. For example, two non-LFT tasks with
            // one failed give the singular failed label; with none failed, the count of 2 gives
            // the multiple label with 2 filled in.
            if (pendingTasks.Any(x => x.State == TaskState.Failed))
            {
                var failedCount = pendingTasks.Count(x => x.State == TaskState.Failed);
                return failedCount != 1 ? 
                    FileReaderCache.ObrabexFileReader.ReplaceWithParameters("RibbonTasksProcessingButtonLabelFailedMultiple", failedCount) : 
                    FileReaderCache.ObrabexFileReader["RibbonTasksProcessingButtonLabelFailed"];
            }
            
            var pendingCount = pendingTasks.Count();

            // Any count other than 1 uses the parameterised text. If every task is of type
            // OutlookLft, the count is 0 and the multiple label shows 0.
            return pendingCount != 1 ?
                FileReaderCache.ObrabexFileReader.ReplaceWithParameters("RibbonTasksProcessingButtonLabelMultiple", pendingCount) : 
                FileReaderCache.ObrabexFileReader["RibbonTasksProcessingButtonLabel"];
        }


        /// <summary>
        /// Determines whether the OnTasksProcessingButtonClick control is enabled
        /// </summary>
        /// <param name="control">The control.</param> 
        /// <returns>
        ///   <c>true</c> if [IsLargeFileProcessingButtonEnabled] [the specified control]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTasksProcessingButtonEnabled(IRibbonControl control)
        {
            // Enabled when a signed-in session has any task, OutlookLft tasks included. There is
            // no _init check; only the operational mode is tested first.
            if (Globals.SwitchAddin.OperationalMode == null)
            {
                return false;
            }

            return _session.SessionStatus().IsSignedIn && _session.Policies().TaskInformation.Any();
        }

        /// <summary>
        /// Gets the image of the OnTasksProcessingButtonClick control.
        /// </summary>
        public Image GetTasksProcessingButtonImage(IRibbonControl control)
        {
            if (Globals.SwitchAddin.OperationalMode == null)
            {
                return null;
            }

            if (!(_session.SessionStatus().IsSignedIn && _session.Policies().TaskInformation.Any()))
            {
                return null;
            }

            // Shows the error image as soon as any task, of any type, has failed.
            return !_session.Policies().TaskInformation.Any(x => x.State == TaskState.Failed) 
                ? Properties.Resources.packagesprocessing 
                : Properties.Resources.packagesprocessingerror;
        }

        /// <summary>
        /// Gets the ScreenTip of the OnTasksProcessingButtonClick control.
        /// </summary>
        public string GetTasksProcessingButtonScreenTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonTasksProcessingButtonScreenTip"] : null;
        }

        /// <summary>
        /// Gets the SuperTip of the OnTasksProcessingButtonClick control.
        /// </summary>
        public string GetTasksProcessingButtonSuperTip(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonTasksProcessingButtonSuperTip"] : null;
        }

        /// <summary>
        /// Raised when the user clicks the OnTasksProcessingButtonClick control.
        /// </summary>
        public void OnTasksProcessingButtonClick(IRibbonControl control)
        {
            // Reuses the single modal created with the ribbon for every click.
            _fileTransfer.ShowTransferWindow(_session);
        }
        #endregion
        #region Backstage view methods

        /// <summary>
        /// Gets a value indicating whether the specified Backstage View group is visible
        /// </summary>
        public bool GetBackStageVisible(IRibbonControl control)
        {
            // The Backstage group appears only in the main explorer window, because an inspector
            // context fails the Explorer cast.
            return _init && (control.Context as Switch.Explorer) != null;
        }

        /// <summary>
        /// Gets the title for the Backstage View.
        /// </summary>
        public string GetBackStageTitle(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["ProductName"] : null;
        }
        #endregion
        #region SessionGroup button methods

        /// <summary>
        /// Gets a value indicating whether the OnSessionButtonClick control is visible.
        /// </summary>
        public bool GetSessionButtonVisible(IRibbonControl control)
        {
            // Whether sign-out is allowed comes from the session query, and the button is hidden
            // when it is not.
            return _init && _session.Query().IsSignOutAllowed;
        }

        /// <summary>
        /// Gets a value indicating whether the OnSessionButtonClick control is enabled.
        /// </summary>
        public bool GetSessionButtonEnabled(IRibbonControl control)
        {
            // The button is enabled only while connected and while the sign-out lock does not
            // disable sign-out.
            return _init && _session.SessionStatus().IsConnected && !_signOutLock.SignOutDisabled();
        }

        /// <summary>
        /// Gets the label of the OnSessionButtonClick control.
        /// </summary>
        public string GetSessionButtonLabel(IRibbonControl control)
        {
            if (!_init) return null;

            // Shows Sign In or Sign Out to match the current sign-in state.
            return !_session.SessionStatus().IsSignedIn ? FileReaderCache.ObrabexFileReader["ButtonSignIn"] : FileReaderCache.ObrabexFileReader["ButtonSignOut"];
        }

        /// <summary>
        /// Raised when the OnSessionButtonClick control is clicked.
        /// </summary>
        public void OnSessionButtonClick(IRibbonControl control)
        {
            // When signed in, the session's Logout service call runs before the local sign-out.
            // Otherwise the click authenticates with the primary mailbox address, or an empty
            // string when there is none.
            _outlookJourney.AuthenticationButtonInBackStagePressed();

            if (_session.SessionStatus().IsSignedIn)
            {
                _session.Services().Logout();
                _session.Perform().SignOut();
            }
            else
            {
                _session.Perform().Authentication(AddressBook.GetPrimaryMailboxSmtp().ValueOrDefault(() => string.Empty));
            }
        }
        #endregion

        #region PoliciesGroup button methods

        /// <summary>
        /// Gets a value indicating whether the OnPoliciesButtonClick control is visible.
        /// </summary>
        public bool GetPoliciesButtonVisible(IRibbonControl control)
        {
            // Visible whenever the session is signed in, even while disconnected.
            return _init && _session.SessionStatus().IsSignedIn;
        }

        /// <summary>
        /// Gets a value indicating whether the OnPoliciesButtonClick control is enabled.
        /// </summary>
        public bool GetPoliciesButtonEnabled(IRibbonControl control)
        {
            // Enabled only when the session is both connected and signed in.
            return _init && _session.SessionStatus().IsConnected && _session.SessionStatus().IsSignedIn;
        }

        /// <summary>
        /// Gets the label of the labelControlLastPolicySync control.
        /// </summary>
        public string GetLastPolicySyncLabel(IRibbonControl control)
        {
            if (!_init) return null;

            // Returns null before configuration; afterwards it returns the last-sync caption from
            // the string table.
            return FileReaderCache.ObrabexFileReader["LabelPoliciesLastUpdatedAt"];
        }

        /// <summary>
        /// Gets the value label of the labelControlLastPolicySync control.
        /// </summary>
        public string GetLastPolicySyncValue(IRibbonControl control)
        {
            if (!_init) return null;
            // DateTime.MinValue means no sync has happened yet, so no value is shown. Otherwise
            // the time is converted with ToLocalTime, which treats Utc and Unspecified kinds as
            // UTC, and formatted in the current culture.
            if (_session.Query().LastPolicySyncDateTime == DateTime.MinValue) return null;
            return _session.Query().LastPolicySyncDateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the label of the OnPoliciesButtonClick control.
        /// </summary>
        public string GetPoliciesButtonLabel(IRibbonControl control)
        {
            return !_init ? null : FileReaderCache.ObrabexFileReader["ButtonRefreshPolicies"];
        }

        /// <summary>
        /// Set on the clicking thread and cleared by the worker, so clicks made while a refresh
        /// runs are ignored.
        /// </summary>
        private bool _policyRefreshInProgress;

        /// <summary>
        /// Raised when the OnPoliciesButtonClick control is clicked.
        /// </summary>
        public void OnPoliciesButtonClick(IRibbonControl control)
        {
            if (!_policyRefreshInProgress)
            {
                _policyRefreshInProgress = true;

                // The refresh runs on its own thread, so the ribbon callback returns at once
                // instead of waiting on the sync.
                new Thread(() =>
                {
                    try
                    {
                        if (_session.SessionStatus().IsSignedIn)
                        {
                            // The risk-based protection token cache is cleared before policies are
                            // synchronised, so later requests obtain fresh tokens.
                            _rbpTokenCache.ClearCache();
                            _session.Policies().Synchronise();
                            // Raising the status change lets listeners refresh, for example
                            // through a ribbon invalidate, when any are subscribed.
                            _session.SessionStatusChange?.Invoke();
                        }
                    }
                    finally
                    {
                        // Clearing the flag in finally lets a later click start a new refresh even
                        // if synchronisation threw.
                        _policyRefreshInProgress = false;
                    }
                })
                {
                    // A new thread does not take the creating thread's culture, so Outlook's
                    // culture is set explicitly for any text produced during the refresh.
                    CurrentCulture = OutlookCulture.CurrentCulture,
                    CurrentUICulture = OutlookCulture.CurrentUICulture
                }
                .Start();
            }
        }
        #endregion
        #region Security Service buttonEsiUrl methods
        /// <summary>
        /// Gets the endpoint for the labelControlEsiUrl button.
        /// </summary>
        public string GetEsiUrlLabel(IRibbonControl control)
        {
            // Returns an empty string before a session exists; otherwise it returns the server's
            // UI link.
            if (_session == null) return "";
            return GetAuthenticationServerUILink();
        }

        /// <summary>
        /// Raised when the labelControlEsiUrl button is clicked.
        /// </summary>
        public void OnEsiUrlClick(IRibbonControl control)
        {
            if (_session != null)
            {
                // Opens the same link as the label in the default handler, and only once a session
                // exists.
                Process.Start(GetAuthenticationServerUILink());
            }
        }

        private string GetAuthenticationServerUILink()
        {
            return "https://" + _session.Query().TokenAuthenticationServer + "/ui";
        }

        #endregion
        #region Copyright methods

        /// <summary>
        /// Gets the label of the copyright link.
        /// </summary>
        public string GetCopyRightLabel(IRibbonControl control)
        {
            // Fixed English text, not taken from the string table.
            return "Click to View Obrabex patents";
        }

        /// <summary>
        /// Gets the copyright text for the current year.
        /// </summary>
        public string GetCopyrightText(IRibbonControl control)
        {
            return string.Format(Properties.Resources.CopyrightText, DateTime.Today.Year);
        }

        /// <summary>
        /// Raised when the copyright link is clicked.
        /// </summary>
        public void OnCopyRightUrlClick(IRibbonControl control)
        {
            // Opens the fixed patents link through Process.Start.
            Process.Start(GetCopyRightUrlLink());
        }

        private string GetCopyRightUrlLink()
        {
            return "https://www.vendor.example/legal/patents";
        }

        #endregion
        #region Version button methods

        /// <summary>
        /// Gets the product version label.
        /// </summary>
        public string GetProductVersion(IRibbonControl control)
        {
            // Returns null before configuration.
            if (!_init) return null;

            // Joins the localised version caption and the add-in version formatted by
            // ToModernDateFormat with a single space.
            return $"{FileReaderCache.ObrabexFileReader["TrayAboutLabelVersion"]} {Utilities.GetAddinVersion().ToModernDateFormat()}";
        }

        /// <summary>
        /// Gets product logo.
        /// </summary>
        public Image GetProductLogo(IRibbonControl control)
        {
            // The theme is read again on every call, so a changed Outlook theme shows the matching
            // logo at the next invalidate: the dark logo for Dark and the standard logo for every
            // other theme.
            var darkTheme = new OfficeSettings().OutlookThemeRegistry() == OutlookTheme.Dark;

            return darkTheme ? Properties.Resources.obrabexLogoDark : Properties.Resources.obrabexSwitchLogo;

        }

        public bool GetUserAccountInformationVisible(IRibbonControl control)
        {
            // Null-checking _session covers the time before ConfigureServices, so no _init test is
            // needed here.
            if(_session == null || !_session.SessionStatus().IsSignedIn)
            {
                return false;
            }

            return true;

        }


        public string GetUserAccountDisplayName(IRibbonControl control)
        {
            // Returns an empty string unless signed in; otherwise it returns the display name from
            // the account info in the session policies.
            if (_session == null || !_session.SessionStatus().IsSignedIn) return string.Empty;

            return _session.Policies().UserAccountInfo.DisplayName;
        }

        public string GetUserAccountUpn(IRibbonControl control)
        {
            // Same guard as the display name; returns the user principal name from the same
            // account info.
            if (_session == null || !_session.SessionStatus().IsSignedIn) return string.Empty;

            return _session.Policies().UserAccountInfo.UserPrincipalName;
        }

        /// <summary>
        /// Gets the label of the OnSettingsButtonClick button.
        /// </summary>
        public string GetSettingsLabel(IRibbonControl control)
        {
            // Returns null before configuration; afterwards it returns the settings label from the
            // string table.
            return _init ? FileReaderCache.ObrabexFileReader["WpfSwitchSecureSettings"] : null;
        }


        /// <summary>
        /// Gets whether the OnCheckBoxMessageProtectionPressed is checked.
        /// </summary>
        public bool CheckBoxMessageProtectionIsPressed(IRibbonControl control)
        {
            // The checkbox state comes straight from user settings and works before configuration;
            // CheckBoxMessageProtectionSet writes each change back at once.
            return SdxUserSettings.AutomaticDecryption;
        }

        /// <summary>
        /// Gets the label of the OnCheckBoxMessageProtectionPressed control.
        /// </summary>
        public string GetCheckBoxMessageProtectionLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["WpfAutomaticDecryptionDescription"] : null;
        }

        /// <summary>
        /// Raised when the OnCheckBoxMessageProtectionPressed control is changed.
        /// </summary>
        public void CheckBoxMessageProtectionSet(IRibbonControl control, bool isPressed)
        {
            // Stores the new checkbox state directly in the user settings.
            SdxUserSettings.AutomaticDecryption = isPressed;
        }

        public bool GetDiagnosticButtonVisible(IRibbonControl control)
        {
            // Visible only when the diagnostics setting equals 1; any other value hides it.
            return SdxUserSettings.Diagnostics == 1;
        }

        /// <summary>
        /// Gets the label of the OnDiagnosticButtonClick button.
        /// </summary>
        public string GetDiagnosticButtonLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["DiagnosticsButton"] : null;
        }

        /// <summary>
        /// Gets the label of the OnLogsButtonClick button.
        /// </summary>
        public string GetLogsButtonLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonOpenLogsLocation"] : null;
        }

        /// <summary>
        /// Raised when the OnLogsButtonClick button is clicked.
        /// </summary>
        public void OnLogsButtonClick(IRibbonControl control)
        {
            // The log folder is LocalApplicationData\temp\switch\logs. CreateDirectory does
            // nothing when the folder exists and creates it otherwise, so Process.Start opens an
            // existing folder. A failure to open it is traced as a warning instead of thrown.
            string logLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp", "switch", "logs");

            Directory.CreateDirectory(logLocation);

            try
            {
                Process.Start(logLocation);
            }
            catch (Exception e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.GenericWarning2, "Failed to open log directory", e.ToString());
            }
        }

        /// <summary>
        /// Gets the label of the OnSendDiagnosticsLinkClick link.
        /// </summary>
        public string GetSendDiagnosticsLinkLabel(IRibbonControl control)
        {
            return _init ? FileReaderCache.ObrabexFileReader["RibbonSendDiagnostics"] : null;
        }

        /// <summary>
        /// Raised when the SendDiagnostics link is clicked.
        /// </summary>
        public void OnSendDiagnosticsLinkClick(IRibbonControl control)
        {
            // Generates a diagnostic zip. On success it creates a new mail to the support mailbox
            // with the zip attached and shows it modelessly through Display(false), so the user
            // can review it before sending. On failure the fault is only traced.
            ServiceLocator.Current.GetInstance<IDiagnosticZipGenerator>()
                .GenerateDiagnosticZip()
                .Match(diagnosticZipLocation =>
                    {
                        var supportMail =
                            (Microsoft.Office.Interop.Outlook.MailItem) Globals.SwitchAddin.Application.CreateItem(
                                Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

                        supportMail.To = "support@vendor.example";
                        supportMail.Subject = "Diagnostic Report";
                        supportMail.Attachments.AddNormalAttachment(diagnosticZipLocation);

                        supportMail.Display(false);
                    },
                    fault =>
                    {
                        Globals.SwitchAddin.TraceFault(fault);

                        return;
                    });
        }

        #endregion

        #region Force non classified actions

        /// <summary>
        /// Decides whether Outlook's built-in Attach File command is replaced by the large-file
        /// picker. The picker is used when the user is not signed in or the DEM policy has a
        /// server-upload mechanism, and also LFT mode is not off, the gateway supports large files
        /// and the LargeFileAttach setting is on. When signed out, || skips reading the DEM policy.
        /// </summary>
        public void OnAttachOverride(IRibbonControl control, ref bool cancelDefault)
        {
            // Starting from false lets the built-in command run on every path that does not reach
            // the picker.
            cancelDefault = false;

            if ((!_session.SessionStatus().IsSignedIn
                 || _session.Policies().GetDemPolicy().Mechanisms
                     .FirstOrDefault(m => m.Configuration is ServerUpload_DEMConfiguration) != null)
                && _lftSettings.IsLftModeOff() == false
                && _gatewaySettings.SupportsLargeFileTransfer()
                && (bool)_lftSettings.LargeFileAttach)
            {
                var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();
                // Without a wrapped item, or for an item with the product disabled, the method
                // returns with cancelDefault still false, so Outlook attaches normally.
                if (item == null || item.SwitchDisabledForItem)
                {
                    return;
                }
                var openFileDialog = new OpenFileDialog { Multiselect = true };
                // The file dialog is owned by Outlook's active window, so it opens modally over
                // that window.
                if (openFileDialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) ==
                    DialogResult.OK)
                {
                    AnalyticsContext.SessionEntry().LftRibbonOpenFileDialog();
                    try
                    {
                        // Each selected file becomes a large-file attachment. An
                        // OperationCanceledException stops the remaining files without an error.
                        foreach (var file in openFileDialog.FileNames)
                        {
                            item.AttachmentsViewModel.AddLftAttachment(file);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                // Set whether the dialog returned OK or was cancelled, so the built-in attach
                // never runs once this branch is taken.
                cancelDefault = true;
            }
        }

        public void OnResendOverride(IRibbonControl control, ref bool cancelDefault)
        {
            var item = GetActiveItem(control.Context).As<ISdxItemWrapper>();
            // Outlook's own Resend is cancelled only for items that carry an encrypted message;
            // without a wrapper it runs as usual.
            cancelDefault = item?.EncryptedSwitchMessage != null;
        }

        public void OnReplyOverride(IRibbonControl control, ref bool cancelDefault)
        {
            // Reply, Reply All and Forward all go through OnPreviewAction, which lets the preview
            // pane take over the command.
            OnPreviewAction(control.Context, PreviewAction.Reply, ref cancelDefault);
        }

        public void OnReplyAllOverride(IRibbonControl control, ref bool cancelDefault)
        {
            OnPreviewAction(control.Context, PreviewAction.ReplyAll, ref cancelDefault);
        }

        public void OnForwardOverride(IRibbonControl control, ref bool cancelDefault)
        {
            OnPreviewAction(control.Context, PreviewAction.Forward, ref cancelDefault);
        }

        /// <summary>
        /// Looks up the preview pane for an inspector first, then for an explorer, and the pane's
        /// handler sets cancelDefault. With no pane, or a context of another type, cancelDefault is
        /// false and Outlook's command runs.
        /// </summary>
        private void OnPreviewAction(object context, PreviewAction action, ref bool cancelDefault)
        {
            var inspector = context as Switch.Inspector;
            var explorer = context as Switch.Explorer;

            SdxPreviewPane previewPane = null;

            if (inspector != null)
            {
                previewPane = Globals.SwitchAddin.SdxPreviewPaneInspectorItem.GetForm(inspector) as SdxPreviewPane;
            }
            else if (explorer != null)
            {
                previewPane = Globals.SwitchAddin.SdxPreviewPaneItem.GetForm(explorer) as SdxPreviewPane;
            }

            if (previewPane != null)
            {
                switch (action)
                {
                    case PreviewAction.Reply:
                        previewPane.OnReply(ref cancelDefault, false);
                        break;
                    case PreviewAction.ReplyAll:
                        previewPane.OnReply(ref cancelDefault, true);
                        break;
                    case PreviewAction.Forward:
                        previewPane.OnForward(ref cancelDefault);
                        break;
                }
            }
            else
            {
                cancelDefault = false;
            }
        }

        public Image GetProductMiniLogo(IRibbonControl control)
        {
            return Properties.Resources.switch_logo;
        }
        #endregion

        /// <summary>
        /// Turns a ribbon context into the product's item wrapper. It returns null without an
        /// operational mode, without a context, when the context is neither an inspector nor an
        /// explorer, or when no item is current.
        /// </summary>
        private ISdxWrapper GetActiveItem(object context)
        {
            if (Globals.SwitchAddin.OperationalMode == null)
            {
                return null;
            }

            if (context == null)
            {
                return null;
            }

            object item = null;

            var inspector = context as Switch.Inspector;
            if (inspector != null)
            {
                item = inspector.CurrentItem;
            }

            var explorer = context as Switch.Explorer;
            if (explorer != null)
            {
                // For an explorer, the inline response being composed is read by name through
                // late-bound reflection instead of through a typed interop member. It gives null
                // when no inline response is open.
                item = explorer.GetType()
                            .InvokeMember(
                                "ActiveInlineResponse",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                null,
                                explorer,
                                null); 
            }

            if (item == null) return null;

            var wrapped = Globals.SwitchAddin.OperationalMode.GetWrapperForItem(item);
            // Only an inspector gets a second try: OnNewInspector sets up the wrapper, and the
            // lookup is repeated.
            if (wrapped == null && inspector != null)
            {
                Globals.SwitchAddin.OperationalMode.OnNewInspector(inspector);
                wrapped = Globals.SwitchAddin.OperationalMode.GetWrapperForItem(item);
            }

            // Releasing the runtime callable wrapper here balances the reference that CurrentItem
            // or ActiveInlineResponse added, since these callbacks run very often. Callers work
            // only with the wrapper returned here.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
            return wrapped;
        }

        private EncryptedSwitchMessage GetEncryptedSwitchMessageFrom(object item)
        {
            // Reads the encrypted-message data from a mail item's properties and releases the
            // properties collection afterwards. Items that are not mail items give null.
            var itemAsMailItem = item as Switch.MailItem;
            if (itemAsMailItem != null)
            {
                var props = itemAsMailItem.ItemProperties;
                var encryptedSwitchMessage = SwitchItemProperties.GetSwitchEncrypted(props);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(props);
                return encryptedSwitchMessage;
            }
            return null;
        }

        /// <summary>
        ///     Gets an embedded resource as string.
        /// </summary>
        /// <param name="resourceName">Name of the embedded resource.</param>
        /// <returns>The embedded resource as string.</returns>
        private static string GetResourceText(string resourceName)
        {
            // Resource names are matched ignoring case, and if several names match, the last one
            // read wins. With no match the result stays null, and GetCustomUI passes that null to
            // Office.
            string resource = null;

            var executingAssembly = Assembly.GetExecutingAssembly();

            foreach (var entry in executingAssembly.GetManifestResourceNames().Where(t => string.Compare(resourceName, t, StringComparison.OrdinalIgnoreCase) == 0))
            {
                using (var resourceReader = new StreamReader(executingAssembly.GetManifestResourceStream(entry)))
                {
                    resource = resourceReader.ReadToEnd();
                }
            }
            if (resource != null)
            {
                var outlookVersion = Obrabex.Sdx.Office.Outlook.Internal.Utilities.GetOutlookVersion();
                
                // On Outlook version 16 or later, removing the markers turns commented-out blocks
                // into live markup. For example, "<!--2016<button/>2016-->" becomes "<button/>";
                // on earlier versions it stays an XML comment.
                if (outlookVersion.Major >= 16)
                {
                    resource = resource.Replace("<!--2016", string.Empty).Replace("2016-->", string.Empty);
                }

                if (OutlookFeatures.SupportsInlineRepsonse())
                {
                    // The same marker technique enables inline-response markup only where Outlook
                    // supports inline responses.
                    resource = resource.Replace("<!--INLINERESPONSE", string.Empty)
                        .Replace("INLINERESPONSE-->", string.Empty);
                }

            }

            return resource;
        }


        /// <summary>
        /// Invalidates the ribbon with the latest classifications and other information
        /// </summary>
        public void Invalidate()
        {
            // Reloads the classification policy only while the session is connected and signed in;
            // otherwise the previously cached policy is kept. Exceptions from the reload are
            // ignored so that the ribbon is still invalidated.
            try
            {
                if (_session.SessionStatus().IsConnected && _session.SessionStatus().IsSignedIn)
                {
                    _classificationPolicy = _session.Policies().GetClassificationPolicy();
                }
            }
            catch (Exception)
            { }
            
            try
            {
                // A null _ribbon, before RibbonLoad, skips the invalidate.
                _ribbon?.Invalidate();
            }
            catch (Exception)
            {
                try
                {
                    // If the direct call throws, it is retried through the UI dispatcher, whose
                    // Invoke runs it synchronously on that thread. If the dispatcher is not
                    // initialised, the failure is only traced.
                    DispatcherHelper.UIDispatcher.Invoke(() =>
                    {
                        _ribbon?.Invalidate();
                    });
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Attempt to use Dispatcher before initialization");
                }
            }
        }
    }
}
