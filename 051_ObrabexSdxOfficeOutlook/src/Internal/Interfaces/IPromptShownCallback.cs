namespace Obrabex.Sdx.Office.Outlook.Internal.Interfaces
{
    /// <summary>
    /// 
    /// Interface to notify when a prompt has been shown/closed.
    /// 
    /// </summary>
    internal interface IPromptShownCallback
    {
        /// <summary>
        /// 
        /// Callback called when a prompt has been shown.
        /// 
        /// </summary>
        void OnPromptShown();
        /// <summary>
        /// Callback called when a prompt has been closed; pairs with OnPromptShown.
        /// </summary>
        void OnPromptClosed();
    }
}
