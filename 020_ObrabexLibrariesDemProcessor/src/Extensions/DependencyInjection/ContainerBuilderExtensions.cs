/*
 * Wires up the processor's services in an Autofac container and returns the same builder so calls
 * can be chained. It registers the parameter hash calculator, the active provider, the prevent
 * service, a single score calculator factory, and one shared trace source. Most of these services
 * need that trace source.
 */
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Libraries.DemProcessor.Utils;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Common.Diagnostics;
using Autofac;

namespace Obrabex.Libraries.DemProcessor.Extensions.DependencyInjection
{
	public static class ContainerBuilderExtensions
	{
		public static ContainerBuilder AddDemProcessor(this ContainerBuilder builder)
		{
			builder.RegisterType<DemParameterHashCalculator>().As<IDemParameterHashCalculator>();
			// The active provider is wrapped in a timing decorator. Both layers resolve
			// ITraceSource, and because it is a singleton they share one tracer. Each resolution
			// of IActiveDemProvider builds a new provider with its own hash calculator.
			builder.Register(c => new DemProviderTimedHashCalculator(new ActiveDemProvider(c.Resolve<IRequirePolicyInformation>(), c.Resolve<IRequireClassificationPolicy>(), c.Resolve<IDemParameterHashCalculator>(), c.Resolve<ITraceSource<EventIds>>()), c.Resolve<ITraceSource<EventIds>>()))
				.As<IActiveDemProvider>();

			builder.RegisterType<PreventService>().As<IPreventService>();

			builder.RegisterType<ScoreCalculatorFactory>().As<IScoreCalculatorFactory>().SingleInstance();

			// The trace source is created once from ITraceFactory under the processor's source
			// name, then shared.
			builder.Register(b => b.Resolve<ITraceFactory>().Create<EventIds>("Obrabex.Libraries.DemProcessor"))
				.As<ITraceSource<EventIds>>().SingleInstance();

			return builder;
		}
	}
}
