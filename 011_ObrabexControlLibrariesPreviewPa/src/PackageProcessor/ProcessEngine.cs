/*
 * Opens the package file read-only and lets other readers share it. The stream, the policy from
 * the policy information and the signed-in user's principal name from the token information go to
 * the package extractor. The stream is disposed as soon as the extractor returns, so all reading
 * happens inside this call.
 */
using System.IO;
using Obrabex.ControlLibraries.PreviewPane.Interfaces;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.ControlLibraries.PreviewPane.PackageProcessor
{
    /// <summary>
    /// Reads the package file and has the package extractor decrypt it for the signed-in user.
    /// </summary>
    public sealed class ProcessEngine : IProcessEngine
    {
        private readonly IPackageExtractor _packageExtractor;
        private readonly IRequirePolicyInformation _policyInformation;
        private readonly IRequireTokenInformation _tokenInformation;

        public ProcessEngine(IPackageExtractor packageExtractor, IRequirePolicyInformation policyInformation, IRequireTokenInformation tokenInformation)
        {
            _packageExtractor = packageExtractor;
            _policyInformation = policyInformation;
            _tokenInformation = tokenInformation;
        }

        public PackageResult Process(string pathToPackage, OpenPackageResult previous = null)
        {
            // FileMode.Open throws when the file is missing; the configurator's Process catches
            // that and turns it into an error result.
            using (var stream = new FileStream(pathToPackage, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A first attempt has no previous result; a repeated one passes it, so the
                // extractor gets the notes or password that were added to it.
                return previous == null
                    ? _packageExtractor.MessageInformation(stream, _policyInformation.DemPolicy, _tokenInformation.Upn)
                    : _packageExtractor.MessageInformation(stream, _policyInformation.DemPolicy, _tokenInformation.Upn, previous);
            }
        }
    }
}
