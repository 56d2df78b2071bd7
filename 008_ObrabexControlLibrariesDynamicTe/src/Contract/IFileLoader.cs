using System.IO;

namespace Obrabex.ControlLibraries.DynamicTextControl.Contract
{
    /// <summary>
    /// Each method returns a stream, empty when its file is absent.
    /// </summary>
    public interface IFileLoader
    {
        /// <summary>
        /// Opens the default language file (if found)
        /// </summary>  
        Stream LoadDefaultFileStream();

        /// <summary>
        /// Opens the relevant culture language file (if found)
        /// </summary>  
        Stream LoadCultureFileStream();

        /// <summary>
        /// Opens the exact culture language file (if found)
        /// </summary>  
        Stream LoadExactCultureFileStream();

        /// <summary>
        /// Opens the custom language file (if found)
        /// </summary>  
        Stream LoadCustomFileStream();
    }
}
