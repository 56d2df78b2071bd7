using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    /// <summary>The ordered send validators that ContextValidator runs before a send.</summary>
    internal interface ISendValidators : IEnumerable<ISendValidator>
    {
    }
}
