/*
 * Answers a save prompt: routed event args that implement IAcceptUserInteraction get IsAccepted
 * set from a Yes/No answer.
 */
using System;
using System.Windows;
using Obrabex.ControlLibraries.PackageProperties.Contracts;

namespace Obrabex.ControlLibraries.Dialogs.ViewModels
{
    /// <summary>
    /// Asks the user whether edits to a package are saved before the properties control leaves it.
    /// </summary>
    public sealed class SentPackagesViewModel
    {
        private readonly Func<bool> _confirmSave;

        /// <summary>
        /// The public constructor asks through a message box; the internal one takes any other
        /// source of the answer.
        /// </summary>
        public SentPackagesViewModel() : this(AskUser)
        {
        }

        internal SentPackagesViewModel(Func<bool> confirmSave)
        {
            _confirmSave = confirmSave;
        }

        public void ShouldSaveChanges(object sender, RoutedEventArgs e)
        {
            // Args that are not IAcceptUserInteraction become null and are ignored, so no question
            // is asked.
            Accept(e as IAcceptUserInteraction);
        }

        internal void Accept(IAcceptUserInteraction interaction)
        {
            if (interaction != null)
            {
                interaction.IsAccepted = _confirmSave();
            }
        }

        private static bool AskUser()
        {
            return MessageBox.Show("Save the changes to this package?", "Sent packages", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
