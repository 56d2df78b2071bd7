using System;
using System.Globalization;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    public enum TaskDialogIcon
    {
        Information,
        Warning,
        Error,
        Question
    }

    public enum TaskDialogCommonButtons
    {
        Ok = 1,
        OK = Ok
    }

    /// <summary>
    /// A custom task dialog button: its Id is the button's Tag and comes back as TaskDialogResult.
    /// </summary>
    public class TaskDialogButton
    {
        public TaskDialogButton(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string Text { get; set; }
    }

    /// <summary>
    /// Hands the bound values (the clicked Button and its TaskDialog) to ButtonClick as one object[].
    /// </summary>
    public class ButtonClickParameterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.Clone();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
