/*
 * Picks the DataTemplate for a content area by testing the runtime type of the bound item against
 * nine view-model types. Each type maps to one template property that the owner assigns. Any other
 * item gives null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    sealed class SwitchContentViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Tests run in order and the first match wins, so a subclass of a listed type gets that
        /// type's template; a class derived from SdxLoadingViewModel gets LoadingTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is SdxViewMessageViewModel)
            {
                return this.ViewMessageTemplate;
            }
            else if (item is SdxLoadingViewModel)
            {
                return this.LoadingTemplate;
            }
            else if (item is SdxErrorViewModel)
            {
                return this.ErrorTemplate;
            }
            else if (item is SdxSignInViewModel)
            {
                return this.SignInTemplate;
            }
            else if (item is SdxOfflineAccessViewModel)
            {
                return this.OfflineAccessTemplate;
            }
            else if (item is SdxRequestAccessViewModel)
            {
                return this.RequestAccessTemplate;
            }
            else if (item is SdxPolicyNotesViewModel)
            {
                return this.PolicyNotesTemplate;
            }
            else if (item is SdxEncryptedViewModel)
            {
                return this.EncryptedTemplate;
            }
            else if (item is SdxFolderViewViewModel)
            {
                return this.FolderViewTemplate;
            }
            
            // Reached for null and for any unlisted type.
            return null;
        }
        /// <summary>
        /// Each template property is null until assigned, so a matched type whose template is unset
        /// also yields null.
        /// </summary>
        public DataTemplate ViewMessageTemplate
        {
            get;
            set;
        }
        public DataTemplate LoadingTemplate
        {
            get;
            set;
        }
        public DataTemplate ErrorTemplate
        {
            get;
            set;
        }
        public DataTemplate SignInTemplate
        {
            get;
            set;
        }
        public DataTemplate OfflineAccessTemplate
        {
            get;
            set;
        }
        public DataTemplate RequestAccessTemplate
        {
            get;
            set;
        }
        public DataTemplate PolicyNotesTemplate
        {
            get;
            set;
        }
        public DataTemplate EncryptedTemplate
        {
            get;
            set;
        }
        public DataTemplate FolderViewTemplate
        {
            get;
            set;
        }
    }
}
