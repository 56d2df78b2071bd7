/*
 * Builds and sends a dialog asking the user to choose a security label. It offers only labels that
 * appear both in the request and in the current classification policy. Emit picks one of two
 * builders: when matches were captured it adds the filtered matches, otherwise it leaves them out.
 * Both paths produce the same title, text, OK and Cancel buttons and drop-down. The policy is
 * fetched from the provider on every build, and the default selection comes from the request's
 * SelectedIndex.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    public sealed class SecurityRequestMessageEmitter : IEmitter
    {
        private readonly IMediator _mediator;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;

        public SecurityRequestMessageEmitter(
            IMediator mediator,
            IInformationControlDataBuilder informationControlDataBuilder,
            IObrabexFileReader obrabexFileReader,
            IRequireClassificationPolicy requireClassificationPolicy)
        {
            _mediator = mediator;
            _informationControlDataBuilder = informationControlDataBuilder;
            _obrabexFileReader = obrabexFileReader;
            _requireClassificationPolicy = requireClassificationPolicy;
        }

        public void Emit(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            // Any() enumerates CapturedMatches once just to choose the branch, and the matches
            // branch enumerates it again when converting.
            var message = activeDemInfo.CapturedMatches.Any()
                ? BuildMessageWithCapturedMatches(activeDemInfo, correlationId)
                : BuildMessage(activeDemInfo, correlationId);
            _mediator.Send(message);
        }

        private DlpSecurityMessage BuildMessageWithCapturedMatches(
            ActiveDEMInfo activeDemInfo,
            System.Guid correlationId)
        {
            // Matches whose category starts with "#" are dropped, so even this branch can end up
            // showing no matches.
            var matches = activeDemInfo
                .CapturedMatches
                .ToDlpMatches(activeDemInfo)
                .Where(e => !e.Category.StartsWith("#"));

            var informationControlData =
                _informationControlDataBuilder.FromSecurityRequest(activeDemInfo.RequestSecurityLabel);
            var dropDownItems =
                CreateDropDown(_requireClassificationPolicy.ProvideClassificationPolicy(),
                    activeDemInfo.RequestSecurityLabel);
            var dropDownDefaultId = CreateDefaultSelectedId(activeDemInfo.RequestSecurityLabel);

            return DlpSecurityMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(informationControlData.Title)
                    .WithMessage(informationControlData.Message)
                    .WithOkButton(_obrabexFileReader["WpfOK"])
                    .WithCancelButton(_obrabexFileReader["WpfCancel"])
                    .WithCorrelationId(correlationId)
                    .WithTags(activeDemInfo.Tags)
                    .WithMatches(matches))
                .WithDropDownItems(dropDownDefaultId, dropDownItems)
                .Build();
        }

        /// <summary>
        /// Same as the matches branch except that WithMatches is not called; used when nothing was
        /// captured.
        /// </summary>
        private DlpSecurityMessage BuildMessage(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            var informationControlData =
                _informationControlDataBuilder.FromSecurityRequest(activeDemInfo.RequestSecurityLabel);
            var dropDownItems =
                CreateDropDown(_requireClassificationPolicy.ProvideClassificationPolicy(),
                    activeDemInfo.RequestSecurityLabel);
            var dropDownDefaultId = CreateDefaultSelectedId(activeDemInfo.RequestSecurityLabel);

            return DlpSecurityMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(informationControlData.Title)
                    .WithMessage(informationControlData.Message)
                    .WithCorrelationId(correlationId)
                    .WithOkButton(_obrabexFileReader["WpfOK"])
                    .WithCancelButton(_obrabexFileReader["WpfCancel"])
                    .WithTags(activeDemInfo.Tags))
                .WithDropDownItems(dropDownDefaultId, dropDownItems)
                .Build();
        }

        /// <summary>
        /// Returns the label id at SelectedIndex, or null when the index is -1 or lower, which
        /// leaves the drop-down without a preselected entry. For example, ids ["A","B"] with index
        /// 1 give "B". The id is read from the request list whether or not the policy contains that
        /// label.
        /// </summary>
        private static string CreateDefaultSelectedId(RequestSecurityLabelDetails requestSecurityLabelDetails)
        {
            string selectedId = null;

            if (requestSecurityLabelDetails.SelectedIndex > -1)
                selectedId = requestSecurityLabelDetails.SecurityLabelIds[requestSecurityLabelDetails.SelectedIndex];

            return selectedId;
        }

        /// <summary>
        /// Maps each requested label id to the first policy label whose Id matches it ignoring
        /// case, keeps the request order and skips ids the policy lacks. For example, request ids
        /// ["conf","x"] against a policy holding only "CONF" yield one item, whose Id is the
        /// policy's spelling "CONF".
        /// </summary>
        private static IEnumerable<DropDownItem> CreateDropDown(ClassificationPolicy policy,
            RequestSecurityLabelDetails requestSecurityLabelDetails)
        {
            var dropDownItems = new List<DropDownItem>();

            var items = requestSecurityLabelDetails.SecurityLabelIds
                .Select(label =>
                    policy.Labels.FirstOrDefault(x => x.Id.Equals(label, System.StringComparison.OrdinalIgnoreCase)));

            // A null from FirstOrDefault marks an id that is not in the policy, and no item is
            // added for it.
            foreach (var securityLabel in items)
                if (securityLabel != null)
                    dropDownItems.Add(
                        new DropDownItem
                        {
                            Description = securityLabel.Description,
                            Id = securityLabel.Id,
                            Image = securityLabel.Icon32,
                            Name = securityLabel.Name
                        });

            return dropDownItems;
        }
    }
}
