using MediatR;

namespace Obrabex.Sdx.Office.Outlook.Events
{
    /// <summary>
    /// Mediator event published when the active state for Outlook has been updated.
    /// </summary>
    public sealed class OutlookActiveStateChangedEvent : INotification
    {
        /// <summary>
        /// Gets how many explorers are currently open.
        /// </summary>
        public int ExplorerCount { get; }

        /// <summary>
        /// Gets how many inspectors are currently open.
        /// </summary>
        public int InspectorCount { get; }

        /// <summary>
        /// Gets whether Outlook is considered active.
        /// </summary>
        public bool IsActive { get; }

        /// <summary>
        /// Create an <see cref="OutlookActiveStateChangedEvent"/>.
        /// </summary>
        /// <param name="explorerCount">How many explorers are currently open.</param>
        /// <param name="inspectorCount">How many inspectors are currently open.</param>
        /// <param name="isActive">Whether Outlook is considered active.</param>
        public OutlookActiveStateChangedEvent(int explorerCount, int inspectorCount, bool isActive)
        {
            ExplorerCount = explorerCount;
            InspectorCount = inspectorCount;
            IsActive = isActive;
        }
    }
}
