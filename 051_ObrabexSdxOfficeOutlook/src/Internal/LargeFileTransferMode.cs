namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// The numeric values are set explicitly, so keep them unchanged if they are stored or compared
    /// as numbers.
    /// </summary>
    internal enum LargeFileTransferMode
    {
        // Turns off the Large Secure Transfer File Sharing Mechanism where it can be.
        Off = 0,
        
        // Turns on Drag And Drop
        DragAndDrop = 1,

        // Shows the Full Sidebar
        FullSideBar = 2
    }
}
