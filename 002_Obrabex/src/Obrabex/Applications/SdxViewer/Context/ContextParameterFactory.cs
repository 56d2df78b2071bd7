using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Applications.SdxViewer.Context
{
    /// <summary>
    /// Contains factories to create autofac models
    /// </summary>
    internal static class ContextParameterFactory
    {
        /// <summary>
        /// Get the <see cref="IEnumerable{Parameter}"/> for the preview model
        /// </summary>
        /// <param name="filename"> File Name</param>
        /// <returns>list of parameters</returns>
        public static IEnumerable<Parameter> PreviewModel(string filename)
        {
            // The name "model" must match the constructor parameter name of the resolved type, or
            // Autofac will not supply this value.
            return new List<Parameter>
                   {
                       new NamedParameter(
                           "model",
                           new SdxPreviewModel(filename))
                   };
        }

        /// <summary>
        /// Get the <see cref="IEnumerable{Parameter}"/> for the properties model
        /// </summary>
        /// <param name="mediaId">The <see cref="MediaId"/></param>
        /// <param name="classificationPolicy">The Classification policy</param>
        /// <returns>list of parameters</returns>
        public static IEnumerable<Parameter> PropertiesModel(MediaId mediaId, ClassificationPolicy classificationPolicy)
        {
            // A new SdxPropertiesModel is created on every call; the name "model" must match the
            // target constructor parameter.
            return new List<Parameter>
                   {
                       new NamedParameter(
                           "model",
                           new SdxPropertiesModel(mediaId, classificationPolicy))
                   };
        }
    }
}
