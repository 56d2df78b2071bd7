using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Obrabex.ControlLibraries.UserDialogs.EventArgs;
using Obrabex.ControlLibraries.UserDialogs.Extensions;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.ControlLibraries.UserDialogs.Models;
using Obrabex.ControlLibraries.UserDialogs.Utils;
using Markdig;
using GalaSoft.MvvmLight.Command;

namespace Obrabex.ControlLibraries.UserDialogs.Controls;

/// <summary>
///     DialogContainer.
/// </summary>
[TemplatePart(Name = "PART_DialogParts", Type = typeof(StackPanel))]
public class DialogContainer : BrandedControl, INotifyPropertyChanged
{
    /// <summary>
    /// Sections are shown in the order the With* calls add them, because Reload and OnApplyTemplate
    /// copy this list into the panel in sequence.
    /// </summary>
    private readonly List<Control> _hostedControls = [];
    private Action<DialogMessage> _cancelAction = _ => { };
    private Action<DialogMessage> _confirmAction = _ => { };
    private Action<DialogMessage> _okAction = _ => { };
    private Action<DialogMessage> _rejectAction = _ => { };
    private DialogButtonControl? _dialogButtonControl;

    private StackPanel? _dialogParts;

    private DateTime? _notAfterUtc;

    private DateTime? _notBeforeUtc;

    private QuestionAndAnswerControl? _qaControl;

    private SuppressRbpControl? _suppressRbpControl;

    /// <summary>
    /// This makes WPF look up the theme style keyed to DialogContainer instead of the base
    /// control's style, which supplies the named template parts.
    /// </summary>
    static DialogContainer() =>
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(DialogContainer),
            new FrameworkPropertyMetadata(typeof(DialogContainer))
        );

    /// <summary>
    ///     The currently selected classification
    /// </summary>
    public ClassificationItem? SelectedClassification { get; set; }

    /// <summary>
    ///     The currently selected tag
    /// </summary>
    public TagItem? SelectedTag { get; set; }

    /// <summary>
    ///     The dialog message.
    /// </summary>
    public DialogMessage? DialogMessage { get; private set; }

    /// <summary>
    /// The selected mechanism item
    /// </summary>
    public MechanismItem? SelectedMechanism { get; set; }

    /// <summary>
    /// Property to check if all controls are valid
    /// </summary>
    public bool AllControlsValid =>
        _hostedControls
            .Where(x => x is IValidateControl)
            .All(x => x is IValidateControl { IsValid: true });

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    ///     The on initialized.
    /// </summary>
    /// <param name="e">
    ///     The e.
    /// </param>
    protected override void OnInitialized(System.EventArgs e)
    {
        // The template is applied here explicitly, because styling otherwise left the template
        // parts unset. WPF may still call OnApplyTemplate again later.
        base.OnInitialized(e);

        // Move this here due to the styling templates not being applied
        OnApplyTemplate();
    }

    /// <summary>
    ///     Configures the container for the specified message.
    /// </summary>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithConfiguredContainer()
    {
        // The panel children, the hosted list, the selected tag, classification and mechanism,
        // the restriction dates and the question and suppression references are all reset.
        _dialogParts?.Children.Clear();
        _hostedControls.Clear();
        SelectedTag = null;
        SelectedClassification = null;
        SelectedMechanism = null;
        _notBeforeUtc = null;
        _notAfterUtc = null;
        _qaControl = null;
        _suppressRbpControl = null;
        return this;
    }

    /// <summary>
    ///     The load image.
    /// </summary>
    /// <param name="imageData">
    ///     The image data.
    /// </param>
    /// <returns>
    ///     The <see cref="BitmapImage" />.
    /// </returns>
    private static BitmapImage? LoadImage(byte[]? imageData)
    {
        if (imageData is null || imageData.Length == 0)
        {
            return null;
        }

        BitmapImage image = new();
        using (MemoryStream mem = new(imageData))
        {
            mem.Position = 0;

            image.BeginInit();
            image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
            // MemoryStream once the using block disposes it. Without it the bitmap would try to
            // read from a closed stream later.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = null;
            image.StreamSource = mem;
            image.EndInit();
        }

        // Freezing makes the bitmap read-only, so it can be shared across threads and handed to
        // controls that the caller may build elsewhere. Invalid image bytes throw from EndInit
        // above, and the exception passes through the calling With* method.
        image.Freeze();

        return image;
    }

    /// <summary>
    ///     Configures the container for the specified message.
    /// </summary>
    /// <param name="dialogMessage">
    ///     The dialog message.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithDialogMessage(DialogMessage dialogMessage)
    {
        // This resets all four button actions to no-ops, so WithOkAction, WithCancelAction,
        // WithConfirmAction and WithRejectAction must come after this call in the chain, or they
        // are lost.
        DialogMessage = dialogMessage;
        _okAction = _ => { };
        _cancelAction = _ => { };
        _confirmAction = _ => { };
        _rejectAction = _ => { };
        return this;
    }

    /// <summary>
    ///     Configures the OK button for the dialog
    /// </summary>
    /// <param name="action">
    ///     The action.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithOkAction(Action<DialogMessage> action)
    {
        _okAction = action;
        return this;
    }

    /// <summary>
    ///     Configures the cancel button for the dialog
    /// </summary>
    /// <param name="action">
    ///     The action.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithCancelAction(Action<DialogMessage> action)
    {
        _cancelAction = action;
        return this;
    }

    /// <summary>
    ///     Configures the confirm button for the dialog
    /// </summary>
    /// <param name="action">
    ///     The action.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithConfirmAction(Action<DialogMessage> action)
    {
        _confirmAction = action;
        return this;
    }

    /// <summary>
    ///     Configures the reject button for the dialog
    /// </summary>
    /// <param name="action">
    ///     The action.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithRejectAction(Action<DialogMessage> action)
    {
        _rejectAction = action;
        return this;
    }

    /// <summary>
    ///   The with tags.
    /// </summary>
    /// <param name="confirmationMessageDropDownItems">
    ///   The confirmation message drop down items.
    /// </param>
    /// <returns>
    ///   The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithTags(DropDownItems? confirmationMessageDropDownItems)
    {
        TagControl tagControl = new();
        tagControl.TagChanged += TagControlOnTagChanged;
        // The control and its handler are always created, but the section is only hosted when
        // items are supplied. Null items mean no tag section and no default selection.
        if (confirmationMessageDropDownItems is not null)
        {
            tagControl.TagItems.Clear();
            foreach (DropDownItem tagItem in confirmationMessageDropDownItems.Items)
            {
                TagItem tag = new()
                              {
                                  Name = tagItem.Name,
                                  Description = tagItem.Description,
                                  Id = tagItem.Id,
                                  Image = LoadImage(tagItem.Image)
                              };
                
                // When several items share DefaultItemId, the last one wins. When none match,
                // SelectedTag keeps whatever value it already had.
                if(tagItem.Id == confirmationMessageDropDownItems.DefaultItemId)
                {
                    tagControl.SelectedItem = tag;
                    // SelectedTag is read back from the control rather than set from the local
                    // item, so it holds whatever the control actually accepted.
                    SelectedTag = tagControl.SelectedItem;
                }
                
                tagControl.TagItems.Add(tag);
            }

            _hostedControls.Add(tagControl);
        }

        return this;
    }

    /// <summary>
    ///   The with classification.
    /// </summary>
    /// <param name="confirmationMessageDropDownItems">
    ///   The confirmation message drop down items.
    /// </param>
    /// <returns>
    ///   The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithClassification(DropDownItems? confirmationMessageDropDownItems)
    {
        ClassificationControl classificationControl = new();
        classificationControl.ClassificationChanged += ClassificationControlOnClassificationChanged;
        // Null items mean no classification section is shown, and SelectedClassification is left
        // unchanged.
        if (confirmationMessageDropDownItems is not null)
        {
            classificationControl.ClassificationItems.Clear();
            foreach (DropDownItem classificationItem in confirmationMessageDropDownItems.Items)
            {
                ClassificationItem classification = new()
                                                    {
                                                        Name = classificationItem.Name,
                                                        Description = classificationItem.Description,
                                                        Id = classificationItem.Id,
                                                        Image = LoadImage(classificationItem.Image)
                                                    };
                
                // When several items match the default id, the last one becomes the selection.
                // With no match, the previous selection stays.
                if(classificationItem.Id == confirmationMessageDropDownItems.DefaultItemId)
                {
                    classificationControl.SelectedItem = classification;
                    SelectedClassification = classificationControl.SelectedItem;
                }
                
                classificationControl.ClassificationItems.Add(classification);
            }

            _hostedControls.Add(classificationControl);
        }

        return this;
    }

    /// <summary>
    ///     Tag control on tag changed
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    private void TagControlOnTagChanged(object sender, RoutedEventArgs e)
    {
        // Events of other argument types are ignored and leave the selection unchanged.
        if (e is TagEventArgs tagEventArgs)
        {
            SelectedTag = tagEventArgs.TagItem;
        }
    }

    /// <summary>
    ///     Classification control on classification changed
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    private void ClassificationControlOnClassificationChanged(object sender, RoutedEventArgs e)
    {
        if (e is ClassificationEventArgs classificationEventArgs)
        {
            SelectedClassification = classificationEventArgs.Classification;
        }
    }

    /// <summary>
    ///     Get the classification result
    /// </summary>
    /// <returns>
    ///     The <see cref="ClassificationItem" />.
    /// </returns>
    public ClassificationItem? GetClassificationResult() => SelectedClassification;

    /// <summary>
    ///     Gets the tag result.
    /// </summary>
    /// <returns>
    ///     The <see cref="TagItem" />.
    /// </returns>
    public TagItem? GetTagResult() => SelectedTag;

    /// <summary>
    ///     Configures the matches control for the specified message.
    /// </summary>
    /// <param name="confirmationMessageMatches">
    ///     The confirmation message matches.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithMatches(IEnumerable<DlpMatch>? confirmationMessageMatches)
    {
        // Both null and an empty sequence add no matches section.
        if (confirmationMessageMatches is not null)
        {
            // The sequence is materialised once, so it is not enumerated twice by Any and the
            // loop.
            List<DlpMatch> dlpMatches = confirmationMessageMatches.ToList();

            MatchesControl matchesControl = new();
            if (dlpMatches.Any())
            {
                matchesControl.MatchListItems.Clear();
                foreach (DlpMatch dlpMatch in dlpMatches)
                {
                    // An empty or null localised category falls back to the raw category name.
                    string matchCategory = string.IsNullOrEmpty(dlpMatch.LocalisedCategory)
                                               ? dlpMatch.Category
                                               : dlpMatch.LocalisedCategory;

                    MatchListItem matchListItem = new()
                    {
                        Category = matchCategory,
                        Match = dlpMatch.Match,
                        Location = dlpMatch.Location
                    };

                    matchesControl.MatchListItems.Add(matchListItem);
                }

                _hostedControls.Add(matchesControl);
            }
        }

        return this;
    }

    /// <summary>
    /// Adds the OverviewControl to the dialog configuration
    /// </summary>
    /// <param name="infoPanel">The information panel</param>
    /// <returns>
    ///  The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithOverviewControl(InfoPanel infoPanel)
    {
        OverviewControl overviewControl = new();
        // The overview is hosted even when infoPanel is null, giving an empty section. The message
        // body is only set when ShowMessage is true.
        if(infoPanel is not null)
        {
            if(infoPanel.ShowMessage is true)
            {
                // All leading zero-width spaces are stripped when HasMarkdownMark is true. Other
                // messages are passed through unchanged.
                overviewControl.Body = infoPanel.Message.HasMarkdownMark()
                ? infoPanel.Message.TrimStart('\u200B') 
                : infoPanel.Message;
            }
            overviewControl.Heading = infoPanel.Title;
            // A new Markdig pipeline is built on every call, and only when infoPanel is not null.
            overviewControl.MarkdownPipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().Build();
        }
        _hostedControls.Add(overviewControl);
        return this;
    }
    
    /// <summary>
    /// Adds the QuestionAndAnswerControl to the dialog configuration 
    /// </summary>
    /// <param name="qaInfo"> Information to populate the question and answer control with </param>
    /// <returns>
    ///   The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithQuestionAndAnswerControl(QuestionAnswerInfo? qaInfo)
    {
        // always create the control, so it can be used to return a result
        QuestionAndAnswerControl questionAndAnswerControl = new();
        if(qaInfo is not null)
        {
            questionAndAnswerControl.IsQuestionReadOnly = qaInfo.IsQuestionReadOnly;
            questionAndAnswerControl.Question = qaInfo.Question;
            questionAndAnswerControl.Answer = qaInfo.Answer;
            questionAndAnswerControl.Hint = qaInfo.Hint;
            // The hint starts hidden whatever the supplied info says.
            questionAndAnswerControl.ShowHint = Visibility.Collapsed;
            questionAndAnswerControl.ValidationPattern = qaInfo.ValidationPattern;
            // AllControlsValid is re-raised on each answer change only when qaInfo was supplied.
            // Without it, the control exists only so GetQuestionResult has something to read.
            questionAndAnswerControl.AnswerUpdated = _ =>
            {
                OnPropertyChanged(nameof(AllControlsValid));
            };
        }

        // A later call replaces this reference, so results and IsAnswerValid come from the last
        // question control added, while earlier ones stay hosted.
        _qaControl = questionAndAnswerControl;
        _hostedControls.Add(questionAndAnswerControl);
        return this;
    }

    /// <summary>
    ///     Configures the openfile control for the dialog
    /// </summary>
    /// <param name="progress">
    ///     The <see cref="LftDownloadCompletedMessage" /> item to use to populate the control fields.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithOpenFile(LftDownloadCompletedMessage progress)
    {
        // Both commands are handed to FileInteractions, and the path comes from the completed
        // download message.
        LftFileOpenControl openFileControl = new()
        {
            OpenExplorerCommand = new RelayCommand<object>(FileInteractions.OpenExplorer),
            OpenFileCommand = new RelayCommand<object>(FileInteractions.OpenFileAction),
            FilePath = progress.FilePath
        };
        
        _hostedControls.Add(openFileControl);
        return this;
    }


    /// <summary>
    /// Is the data in the custom controls valid
    /// </summary>
    /// <returns>
    /// True if the answer is valid
    /// False if the answer is invalid
    /// </returns>
    public bool IsAnswerValid() => _qaControl?.IsAnswerValid() ?? false;

    /// <summary>
    /// Gets the question and answer result to return to the client
    /// </summary>
    /// <returns>
    ///  A new QuestionAnswerInfo Item with result from QA Field
    /// </returns>
    public QuestionAnswerInfo GetQuestionResult()
    {
        // This never returns null fields. Without a question control, the result has empty strings
        // and IsQuestionReadOnly is false.
        return new()
               {
                   Answer = _qaControl?.Answer ?? string.Empty,
                   Question = _qaControl?.Question ?? string.Empty,
                   IsQuestionReadOnly = _qaControl?.IsQuestionReadOnly ?? false
               };
    }
    
    /// <summary>
    ///     The with mechanism.
    /// </summary>
    /// <param name="dropDownItems">
    ///     The drop down items.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithMechanism(DropDownItems? dropDownItems)
    {
        MechanismControl mechanismControl = new();
        mechanismControl.MechanismChanged += MechanismControlOnMechanismChanged;
        // Unlike tags and classification, no default is selected here. SelectedMechanism changes
        // only when the user picks an item.
        if (dropDownItems is not null)
        {
            mechanismControl.MechanismItems.Clear();
            foreach (DropDownItem mechanismItem in dropDownItems.Items)
            {
                MechanismItem mechanism = new()
                                          {
                                              Name = mechanismItem.Name,
                                              Description = mechanismItem.Description,
                                              Id = mechanismItem.Id,
                                              Image = LoadImage(mechanismItem.Image)
                                          };
                
                mechanismControl.MechanismItems.Add(mechanism);
            }

            _hostedControls.Add(mechanismControl);
        }

        return this;
    }

    /// <summary>
    /// Adds the version control to the dialog configuration
    /// </summary>
    /// <param name="version">The version</param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithVersion(string version)
    {
        // The version section is always added, whatever string is passed.
        VersionControl versionControl = new() { Version = version };
        _hostedControls.Add(versionControl);
        return this;
    }

    /// <summary>
    /// Adds the dont check again form into the dialog
    /// </summary>
    /// <returns>
    /// The <see cref="DialogContainer"/>.
    /// </returns>
    public DialogContainer WithSuppression()
    {
        SuppressRbpControl suppressRbpControl = new();
        // ShouldSuppressResult reads this reference. Without a call to WithSuppression it always
        // reports false.
        _suppressRbpControl = suppressRbpControl;
        _hostedControls.Add(suppressRbpControl);

        return this;
    }

    /// <summary>
    ///     The with restriction.
    /// </summary>
    /// <param name="notBeforeUtc">
    ///     The not before utc.
    /// </param>
    /// <param name="notAfterUtc">
    ///     The not after utc.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithMessageRestriction(DateTime? notBeforeUtc, DateTime? notAfterUtc)
    {
        MessageRestrictionsControl messageRestrictionControl = new(notBeforeUtc, notAfterUtc);

        // The supplied dates are stored up front, so NotBeforeUtc and NotAfterUtc return them even
        // if the user never edits the control. The change events overwrite them.
        _notAfterUtc = notAfterUtc;
        _notBeforeUtc = notBeforeUtc;

        messageRestrictionControl.NotAfterUtcChanged += MessageRestrictionsControl_NotAfterUtcChanged;
        messageRestrictionControl.NotBeforeUtcChanged += MessageRestrictionsControl_NotBeforeUtcChanged;

        _hostedControls.Add(messageRestrictionControl);

        return this;
    }

    /// <summary>
    ///     The with validation.
    /// </summary>
    /// <param name="message">
    ///     The send validation message.
    /// </param>
    /// <returns>
    ///     The <see cref="DialogContainer" />.
    /// </returns>
    public DialogContainer WithValidation(SendValidationMessage message)
    {
        ValidationControl validationControl = new();

        List<ValidationItem> subjects = [];
        List<ValidationItem> recipients = [];
        List<ValidationItem> attachments = [];

        foreach (Confirm confirmationItem in message.ConfirmationItems)
        {
            // Empty or null subject, recipient and attachment strings are skipped, so each list
            // can be shorter than ConfirmationItems, or empty.
            if(!string.IsNullOrEmpty(confirmationItem.Subject))
            {
                subjects.Add(new ValidationItem
                {
                    Text = confirmationItem.Subject
                });
            }

            if (!string.IsNullOrEmpty(confirmationItem.Recipients))
            {
                recipients.Add(new ValidationItem { Text = confirmationItem.Recipients });
            }

            if (!string.IsNullOrEmpty(confirmationItem.Attachments))
            {
                attachments.Add(new ValidationItem { Text = confirmationItem.Attachments });
            }
        }

        validationControl.Subject = subjects;
        validationControl.Recipients = recipients;
        validationControl.Attachments = attachments;
        
        _hostedControls.Add(validationControl);
        return this;
    }

    /// <summary>
    ///     Message restrictions control on not before utc changed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    private void MessageRestrictionsControl_NotBeforeUtcChanged(object sender, RoutedEventArgs e)
    {
        // Only DateTimeEventArgs update the stored value. The value can become null if the event
        // carries null.
        if (e is DateTimeEventArgs dateTimeEventArgs)
        {
            _notBeforeUtc = dateTimeEventArgs.DateTimeUtc;
        }
    }

    /// <summary>
    ///     Message restrictions control on not after utc changed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    private void MessageRestrictionsControl_NotAfterUtcChanged(object sender, RoutedEventArgs e)
    {
        if (e is DateTimeEventArgs dateTimeEventArgs)
        {
            _notAfterUtc = dateTimeEventArgs.DateTimeUtc;
        }
    }

    /// <summary>
    ///     Gets the not before utc.
    /// </summary>
    /// <returns>
    ///     The <see cref="DateTime" />.
    /// </returns>
    public DateTime? NotBeforeUtc() => _notBeforeUtc;

    /// <summary>
    ///     The not after utc.
    /// </summary>
    /// <returns>
    ///     The <see cref="DateTime" />.
    /// </returns>
    public DateTime? NotAfterUtc() => _notAfterUtc;

    /// <summary>
    /// Gets whether rbp should be suppressed or not
    /// </summary>
    /// <returns>
    /// True if flag is set; otherwise, false.
    /// </returns>
    public bool ShouldSuppressResult()
    {
        // This is false when no suppression control was added.
        return _suppressRbpControl is not null
               && _suppressRbpControl.ShouldSuppress;
    }

    /// <summary>
    ///     The mechanism control on mechanism changed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    private void MechanismControlOnMechanismChanged(object sender, RoutedEventArgs e)
    {
        if (e is MechanismEventArgs mechanismEventArgs)
        {
            SelectedMechanism = mechanismEventArgs.Mechanism;
        }
    }

    /// <summary>
    ///     Gets the mechanism result.
    /// </summary>
    /// <returns>
    ///     The <see cref="MechanismItem" />.
    /// </returns>
    public MechanismItem? GetMechanismResult() => SelectedMechanism;

    /// <summary>
    ///     Reloads the dialog container.
    /// </summary>
    public void Reload()
    {
        // The panel is null until the template has been applied. In that case the controls are
        // placed later by OnApplyTemplate, but validation listeners and the AllControlsValid
        // notification below still run now.
        if (_dialogParts is not null)
        {
            _dialogParts.Children.Clear();
            _hostedControls.ForEach(hostedControl =>
                                    {
                                        _dialogParts.Children.Add(hostedControl);
                                    });
        }

        _hostedControls.ForEach(hostedControl =>
                                {
                                    if (hostedControl is IValidateControl validateControl)
                                    {
                                        ListenForValidation(validateControl);
                                    }
                                });

        // This is raised once after wiring so that anything bound to AllControlsValid picks up the
        // initial state of the newly hosted controls.
        OnPropertyChanged(nameof(AllControlsValid));

        if (DialogMessage is not null)
        {
            _dialogButtonControl?.ConfigureButtons(DialogMessage.Buttons);
        }
    }

    /// <summary>
    ///     The on apply template.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Neuter the IsTab stop property to make sure we don't get the focus because of the tab key
        // or via the wpf framework
        IsTabStop = false;

        // When the style lacks this part, hosted controls are kept in the list but are never
        // shown.
        _dialogParts?.Children.Clear();
        _dialogParts = GetTemplateChild("PART_DialogParts") as StackPanel;

        if (_dialogParts is not null)
        {
            _hostedControls.ForEach(hostedControl => { _dialogParts.Children.Add(hostedControl); });
        }

        DialogButtonControl? previousButtonControl = _dialogButtonControl;
        _dialogButtonControl = GetTemplateChild("PART_DialogButtons") as DialogButtonControl;

        if (_dialogButtonControl is not null)
        {
            // Buttons are configured only when a message has already been set. Otherwise Reload
            // configures them later.
            if (DialogMessage is not null)
            {
                _dialogButtonControl.ConfigureButtons(DialogMessage.Buttons);
            }

            // Each handler reads the action fields and DialogMessage when the button is clicked,
            // not when it is subscribed. Actions or a message set after the template is applied
            // are still the ones used.
            if (!ReferenceEquals(_dialogButtonControl, previousButtonControl))
            {
                _dialogButtonControl.OkClick += (_, _) => { _okAction?.Invoke(DialogMessage); };

                _dialogButtonControl.CancelClick += (_, _) => { _cancelAction?.Invoke(DialogMessage); };

                _dialogButtonControl.ConfirmClick += (_, _) => { _confirmAction?.Invoke(DialogMessage); };

                _dialogButtonControl.RejectClick += (_, _) => { _rejectAction?.Invoke(DialogMessage); };
            }
        }
    }
    
    /// <summary>
    /// Listen for notification of AllControlsValid property change
    /// </summary>
    /// <param name="control">Control to listen too</param>
    private void ListenForValidation(INotifyPropertyChanged control)
    {
        control.PropertyChanged += (sender, args) =>
                                   {
                                       OnPropertyChanged(nameof(AllControlsValid));    
                                   };
    }

    /// <summary>
    /// Property Changed
    /// </summary>
    /// <param name="propertyName">name</param>
    protected virtual void OnPropertyChanged([CallerMemberName]string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

}
