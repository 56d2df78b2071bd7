using FluentValidation.Results;

namespace Obrabex.Applications.SdxViewer.Validators
{
    /// <summary>
    /// Provides a contract for a command line validator
    /// </summary>
    internal interface ICommandLineValidator
    {
        /// <summary>
        /// Validates the command line.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The ValidationResult</returns>
        ValidationResult ValidateCommandLine(string[] commandLine);
    }
}
