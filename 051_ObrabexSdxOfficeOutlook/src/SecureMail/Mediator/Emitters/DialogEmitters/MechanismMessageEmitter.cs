/*
 * Shows a dialog that lets the user pick a protection mechanism from the enabled elements of an
 * ActiveDEMInfo, then sends it through IMediator.Send. Emit first checks that there is something
 * to show. BuildMessage then assembles the title and text from the information builder, the
 * filtered matches, Send and Cancel buttons, and a drop-down with one item per enabled element.
 * Each drop-down item copies its element's Mechanism fields, so the item Id is the mechanism Id.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    internal sealed class MechanismMessageEmitter : IEmitter
    {
        private readonly IMediator _mediator;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IObrabexFileReader _obrabexFileReader;

        public MechanismMessageEmitter(IMediator mediator, IInformationControlDataBuilder informationControlDataBuilder, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _informationControlDataBuilder = informationControlDataBuilder;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            // Throws only when no element is enabled and MessageText is null or empty. If either
            // check passes, the dialog is built; when only MessageText is present, the drop-down
            // is empty. The exception text is the localized fallback string.
            if (!activeDemInfo.Any(x => x.Enabled) && string.IsNullOrEmpty(activeDemInfo.MessageText))
            {
                throw new System.Exception(_obrabexFileReader["NoDemsFoundForMessage"]);
            }

            var message = BuildMessage(activeDemInfo, correlationId);

            _mediator.Send(message);
        }

        private DlpMechanismMessage BuildMessage(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            // Matches whose category starts with "#" are excluded from the matches shown.
            var matches = activeDemInfo
                .CapturedMatches
                .ToDlpMatches(activeDemInfo)
                .Where(e => !e.Category.StartsWith("#"));

            var informationControlData = _informationControlDataBuilder.FromActiveDemInfo(activeDemInfo, "DemWizardSelectDemPageTitle");

            return DlpMechanismMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithMessage(informationControlData.Message)
                    .WithTitle(informationControlData.Title)
                    .WithCorrelationId(correlationId)
                    .WithOkButton(_obrabexFileReader["DialogButtonSend"])
                    .WithCancelButton(_obrabexFileReader["WpfCancel"])
                    .WithTags(activeDemInfo.Tags)
                    .WithMatches(matches))
                .WithDropDownItems(CreateDropDown(activeDemInfo.Where(x => x.Enabled)))
                .Build();
        }

        /// <summary>
        /// Builds the list eagerly, so the lazy Where passed in is enumerated exactly once, here.
        /// </summary>
        private static IEnumerable<DropDownItem> CreateDropDown(IEnumerable<ActiveDEMElement> activeDemElements)
        {
            var dropDownItems = new List<DropDownItem>();

            foreach (var element in activeDemElements)
            {
                dropDownItems.Add(new DropDownItem
                {
                    Description = element.Mechanism.Description,
                    Id = element.Mechanism.Id,
                    Image = element.Mechanism.IconImage,
                    Name = element.Mechanism.Name
                });
            }

            return dropDownItems;
        }
    }
}
