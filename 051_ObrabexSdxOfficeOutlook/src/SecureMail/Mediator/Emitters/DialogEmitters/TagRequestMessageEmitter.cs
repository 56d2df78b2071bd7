/*
 * Builds and sends a dialog asking the user to answer a tag request, shaping the controls from the
 * number of answer options. The information builder supplies the title and text from RequestTag,
 * and matches are filtered as in the other dialogs. CreateOkButton and CreateDropDown split the
 * work by option count. One option becomes the OK button's caption, several become drop-down
 * items, and none leaves the default OK text with an empty list. The message goes to a single
 * handler through IMediator.Send.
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
    public sealed class TagRequestMessageEmitter : IEmitter
    {
        private readonly IMediator _mediator;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IObrabexFileReader _obrabexFileReader;

        public TagRequestMessageEmitter(IMediator mediator, IInformationControlDataBuilder informationControlDataBuilder, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _informationControlDataBuilder = informationControlDataBuilder;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            var message = BuildMessage(activeDemInfo, correlationId);
            _mediator.Send(message);
        }

        private DlpTagRequestMessage BuildMessage(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            var informationControlData = _informationControlDataBuilder.FromTagRequest(activeDemInfo.RequestTag);

            var matches = activeDemInfo
                .CapturedMatches
                .ToDlpMatches(activeDemInfo)
                .Where(e => !e.Category.StartsWith("#"));

            return DlpTagRequestMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(informationControlData.Title)
                    .WithMessage(informationControlData.Message)
                    .WithCorrelationId(correlationId)
                    .WithOkButton(CreateOkButton(activeDemInfo.RequestTag))
                    .WithCancelButton(_obrabexFileReader["WpfCancel"])
                    .WithTags(activeDemInfo.Tags)
                    .WithMatches(matches))
                .WithDropDownItems(null, CreateDropDown(activeDemInfo.RequestTag))
                .Build();
        }

        /// <summary>
        /// With exactly one option, the OK caption becomes that option's Title. With null, zero or
        /// several options, the localized OK text is kept.
        /// </summary>
        private string CreateOkButton(RequestTagDetails requestTagDetails)
        {
            var okText = _obrabexFileReader["WpfOK"];

            if (requestTagDetails.Options != null && requestTagDetails.Options.Length == 1)
                okText = requestTagDetails.Options.First().Title;

            return okText;
        }

        /// <summary>
        /// Adds items only for two or more options, which matches CreateOkButton, so a single
        /// option never appears in both places. Each item's Id is the option's Answer, its
        /// Description is the Title and its Name is the Subtitle. For example, three options give
        /// three items in array order.
        /// </summary>
        private static IEnumerable<DropDownItem> CreateDropDown(RequestTagDetails requestTagDetails)
        {
            var dropDownItems = new List<DropDownItem>();

            if (requestTagDetails.Options != null && requestTagDetails.Options.Length > 1)
            {
                foreach (var requestTagOption in requestTagDetails.Options)
                {
                    dropDownItems.Add(new DropDownItem
                    {
                        Description = requestTagOption.Title,
                        Id = requestTagOption.Answer,
                        Image = requestTagOption.Icon,
                        Name = requestTagOption.Subtitle
                    });
                }
            }
                
            return dropDownItems;
        }
    }
}
