using System;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// The default name of the configuration section associated with a component.
    /// This is used to find the default section in the configuration file when opening configuration access.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ConfigurationSectionDefaultNameAttribute : Attribute
    {
        /// <summary>
        /// Constructor associating the name to the decoraed type
        /// </summary>
        /// <param name="defaultSectionName">The name to associate as the default configuration section on this type</param>
        public ConfigurationSectionDefaultNameAttribute(string defaultSectionName)
        {
            // The section name is kept exactly as given; null is not checked here.
            DefaultSectionName = defaultSectionName;
        }

        /// <summary>
        /// The name associated with this attribute
        /// </summary>
        public string DefaultSectionName { get; private set; }
    }
}
