/*
 * One-way WPF converter that turns a sequence of FileModel into display rows. For each file it
 * adds a shell icon and a shell type name, both looked up by file name through
 * FileDetailsResolver. A value that is not an IEnumerable<FileModel> yields null, and ConvertBack
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Obrabex.ControlLibraries.PackageProperties.Models;
using System.Windows.Data;
using Obrabex.ControlLibraries.PackageProperties.Services;

namespace Obrabex.ControlLibraries.PackageProperties.Converters
{
    [ExcludeFromCodeCoverage]
    internal sealed class FilesToListConverter : IValueConverter
    {
        [DebuggerStepThrough]
        [SuppressMessage("ReSharper", "RedundantAssignment", Justification = "Set in object initializer.")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value also lands here and returns null rather than an empty list.
            if (!(value is IEnumerable<FileModel> files))
            { 
                return null;
            }

            var results = new List<FileWithIconModel>();

            // The input is enumerated once, here. Each file costs two shell lookups, and rows keep
            // the input order.
            foreach (var file in files)
            {
                results.Add(
                    new FileWithIconModel
                    {
                        Icon = FileDetailsResolver.IconFromName(file.Name),
                        Modified = file.Modified,
                        Name = file.Name,
                        Size = file.Size,
                        Type = FileDetailsResolver.FileTypeFromName(file.Name)
                    }
                );
            }

            return results;
        }

        [DebuggerStepThrough]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
