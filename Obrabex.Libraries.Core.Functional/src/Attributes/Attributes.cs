using System;

namespace Obrabex.Libraries.Core.Attributes
{
    /// <summary>Marks a class of fault-code constants; names the constant holding the library id.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FaultCodesIndexAttribute : Attribute
    {
        public FaultCodesIndexAttribute(string libIdField)
        {
            LibIdField = libIdField;
        }

        public string LibIdField { get; }
    }

    /// <summary>Resource names of the title and description shown for a fault.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ErrorDialogConfigurationAttribute : Attribute
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}
