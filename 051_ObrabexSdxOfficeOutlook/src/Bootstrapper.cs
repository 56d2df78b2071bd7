namespace Obrabex.Sdx.Office.Outlook
{
	using Autofac;
	using Obrabex.Libraries.Bootstrapper.Contracts;
	using Obrabex.Sdx.Office.Outlook.Extensions.DependencyInjection;

    /// <summary>
    /// The entry point used for bootstrapping the email protection module.
    /// </summary>
    public sealed class Bootstrapper : IObrabexDiscoverable
    {
        /// <summary>
        /// Registers modules and pipelines that are exposed by this plugin.
        /// </summary>
        /// <param name="builder">The container builder object.</param>
        public void Register(ContainerBuilder builder)
        {
            // EMAIL PROTECTION MODULE
            builder.AddEmailProtection();
        }
    }
}
