/*
 * Checks which OK text, window size and button visibility ConfigurationFactory picks for each
 * dialog kind. The constructor builds a container with AddDynamicTextControl only for its effect
 * on shared text reading, then drops it. Each check reads the resulting host settings as a tuple.
 */
using System;
using Autofac;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Xunit;

namespace Obrabex.ControlLibraries.DialogViews.Tests
{
    public class ConfigurationFactoryTests
    {
        public ConfigurationFactoryTests()
        {
            // As the program does: the text container starts and sets the shared reader.
            var builder = new ContainerBuilder();
            builder.AddDynamicTextControl();
            builder.Build();
        }

        [Fact]
        public void Host_settings_for_the_confirm_send_dialog()
        {
            var host = new ConfigurationFactory().SelectConfiguration(DialogConfigurations.ConfirmSend);
            Assert.Equal(("Send", 420, 600, true, true),
                (host.OkText, host.WindowHeight, host.WindowWidth, host.ShowOk, host.ShowCancel));
        }

        /// <summary>
        /// Enum.Parse accepts the numeric string "99" even without a matching name. It is expected
        /// to get OK, height 220 and a cancel button.
        /// </summary>
        [Theory]
        [InlineData("Classification", "OK", 220, true)]
        [InlineData("Mechanisms", "Send", 220, true)]
        [InlineData("DlpNotify", "OK", 420, false)]
        [InlineData("DlpConfirm", "OK", 420, true)]
        [InlineData("DlpListConfirm", "OK", 220, true)]
        [InlineData("MessageRestrictions", "Save settings", 220, true)]
        [InlineData("Error", "Close", 220, false)]
        [InlineData("99", "OK", 220, true)]
        public void Each_dialog_kind_gets_its_button_and_size(string kind, string ok, int height, bool cancel)
        {
            // Named, not typed: xunit on Mono cannot pass this WPF assembly's enum as theory data.
            var host = new ConfigurationFactory().SelectConfiguration(
                (DialogConfigurations)Enum.Parse(typeof(DialogConfigurations), kind));
            // Width and ShowOk are not compared for these kinds.
            Assert.Equal((ok, height, cancel), (host.OkText, host.WindowHeight, host.ShowCancel));
        }
    }
}
