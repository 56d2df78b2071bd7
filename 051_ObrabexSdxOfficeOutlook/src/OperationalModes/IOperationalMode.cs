/*
 * Reacts to new Outlook inspectors and explorers, hands out the wrappers for an item or explorer,
 * and releases all wrappers at once.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    internal interface IOperationalMode
    {
        void OnNewInspector(object inspector);
        void OnNewExplorer(Explorer explorer);
        ISdxWrapper GetWrapperForItem(object item);
        SdxExplorerWrapper GetWrapperForExplorer(object explorer);
        void ReleaseAllWrappers();
    }
}
