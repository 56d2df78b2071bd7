/*
 * Holds the title and description for an error dialog, with optional format arguments. The
 * two-argument constructor leaves DescriptionArguments null, and the string array given to the
 * three-argument one is stored as an object array.
 */
using System;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public sealed class ErrorDialogResult
    {
        public ErrorDialogResult(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public ErrorDialogResult(string title, string description, string[] descriptionArguments)
        {
            Title = title;
            Description = description;
            DescriptionArguments = descriptionArguments;
        }

        public string Title { get; }
        public string Description { get; }

        public Object[] DescriptionArguments { get; }
    }
}
