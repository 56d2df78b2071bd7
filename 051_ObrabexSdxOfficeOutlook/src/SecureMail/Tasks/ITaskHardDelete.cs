using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    /// <summary>
    /// Dictates Functions relating to deletion.
    /// </summary>
    internal interface ITaskHardDelete
    {
        /// <summary>
        /// Signals to the Application that an item requires deleting, namely because it has changed paths.
        /// </summary>
        void HardDelete(ISdxItemWrapper wrapper);
    }
}
