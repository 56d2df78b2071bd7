/*
 * Names which screen the credential entry view should show. The private constructor means
 * instances come only from the static factories, and each flag property compares the stored
 * integer with one constant.
 */
namespace Obrabex.ControlLibraries.Authentication
{
    public sealed class CredentialDisplayMode
    {
        /// <summary>
        /// The six values are distinct, so exactly one flag property is true for any instance.
        /// </summary>
        private const int UsernameEntry = 1;
        private const int PasswordEntry = 2;
        private const int PasswordChange = 3;
        private const int LoadingScreen = 4;
        private const int AutoMode = 5;
        private const int GlobalCatalogMode = 6;

        /// <summary>
        /// Instances do not override equality, so two instances with the same mode are different
        /// objects; compare them through Mode or the flags.
        /// </summary>
        private CredentialDisplayMode(int mode)
        {
            Mode = mode;
        }

        public bool IsUserMode => Mode == UsernameEntry;

        public bool IsPasswordMode => Mode == PasswordEntry;

        public bool IsPasswordChangeMode => Mode == PasswordChange;

        public bool LoadingMode => Mode == LoadingScreen;

        public bool IsAutoMode => Mode == AutoMode;

        public bool IsGlobalCatalogMode => Mode == GlobalCatalogMode;

        /// <summary>
        /// Raw value of the mode, for example 5 for ConfiguredForAutoMode() and 6 for
        /// ConfiguredForGlobalCatalogMode().
        /// </summary>
        public int Mode { get; }

        public static CredentialDisplayMode ConfiguredForUsernameEntry()
        {
            return new CredentialDisplayMode(UsernameEntry);
        }

        public static CredentialDisplayMode ConfiguredForPasswordEntry()
        {
            return new CredentialDisplayMode(PasswordEntry);
        }

        public static CredentialDisplayMode ConfiguredForPasswordChange()
        {
            return new CredentialDisplayMode(PasswordChange);
        }

        public static CredentialDisplayMode ConfiguredForLoadingScreen()
        {
            return new CredentialDisplayMode(LoadingScreen);
        }

        public static CredentialDisplayMode ConfiguredForAutoMode()
        {
            return new CredentialDisplayMode(AutoMode);
        }

        public static CredentialDisplayMode ConfiguredForGlobalCatalogMode()
        {
            return new CredentialDisplayMode(GlobalCatalogMode);
        }
    }
}
