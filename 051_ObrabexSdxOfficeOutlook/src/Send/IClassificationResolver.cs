/*
 * Exposes the ClassificationPolicy and maps a classification id to a SecurityLabel, wrapped in an
 * Option that may be empty.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;

namespace Obrabex.Sdx.Office.Outlook.Send
{
    internal interface IClassificationResolver
    {
        ClassificationPolicy ClassificationPolicy { get; }
        Option<SecurityLabel> LabelFrom(string classificationId);
    }
}
