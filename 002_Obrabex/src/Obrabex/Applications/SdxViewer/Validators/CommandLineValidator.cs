/*
 * Checks the program's command-line arguments by wrapping them in a CommandLineModel and running
 * FluentValidation rules over it, returning the ValidationResult with any messages looked up
 * through FileReaderCache. A new ArgumentValidator is built on every call, so no state is kept
 * between validations.
 */
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using Obrabex.ControlLibraries.DynamicTextControl;
using FluentValidation;
using FluentValidation.Results;
using System;
using System.IO;

namespace Obrabex.Applications.SdxViewer.Validators
{
    internal sealed class CommandLineValidator : ICommandLineValidator
    {
        public CommandLineValidator()
        {
        }

        public ValidationResult ValidateCommandLine(string[] commandLine)
        {
            var model = new CommandLineModel(commandLine.Length, commandLine);
            var validator = new ArgumentValidator();
            return validator.Validate(model);
        }
    }

    internal sealed class ArgumentValidator : AbstractValidator<CommandLineModel>
    {
        internal ArgumentValidator()
        {
            // Exactly two arguments are required. With three arguments the count rule fails, but
            // the file checks still run on the second argument.
            RuleFor(cmd => cmd.ParameterCount).Equal(2)
                 .WithMessage(FileReaderCache.ObrabexFileReader["SdxViewerWrongNumberParamters"]);
            // The guard keeps index 1 from being read when fewer than two arguments exist; the
            // count error alone is then reported.
            When(x => x.ParameterCount > 1, () =>
            {
                // Trailing whitespace is trimmed before the extension test, so "a.SWITCH " passes
                // that test. File.Exists checks the untrimmed string.
                RuleFor(cmd => cmd.FilenameSupplied[1])
                    .Must(x => x.TrimEnd(Array.Empty<char>())
                    .EndsWith(".switch", StringComparison.OrdinalIgnoreCase))
                    .WithMessage(FileReaderCache.ObrabexFileReader["SdxViewerMustEndInSwitch"])
                    .Must(File.Exists)
                    .WithMessage(FileReaderCache.ObrabexFileReader["SdxViewerFileMustExist"]);
            });
        }
    }
}
