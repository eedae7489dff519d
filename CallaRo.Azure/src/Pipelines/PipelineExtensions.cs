/*
 * Registers a list of step types on a pipeline builder and makes sure the shared settings map has
 * an entry for each one, so every registered step can later find its own settings under its class
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PipelineFramework.Abstractions;
using PipelineFramework.Abstractions.Builder;
using CallaRo.Core.Extensions;
using CallaRo.Core.Properties;

namespace CallaRo.Azure.Pipelines
{
	internal static class PipelineExtensions
	{
		[ExcludeFromCodeCoverage]
		public static IAdditionalPipelineComponentHolder<IAsyncPipeline<TPayload>, IAsyncPipelineComponent<TPayload>, TPayload>
			AddStepsAndInitializeSettings<TPayload>(this IInitialPipelineComponentHolder<IAsyncPipeline<TPayload>, IAsyncPipelineComponent<TPayload>, TPayload> initialComponentHolder, IEnumerable<Type> stepsTypes,
				IDictionary<string, IDictionary<string, string>> settings)
		{
			// The sequence is read into a list once, so the emptiness check and the loop see the
			// same items; an empty list throws ArgumentException.
			var toList = stepsTypes.ToList();
			if (!toList.Any())
				throw new ArgumentException(Resources.NoStepTypesProvidedException, nameof(stepsTypes));

			var holder = initialComponentHolder;
			foreach (var step in toList)
			{
				holder = holder.WithComponent(step);
				InitializeSettingsForStep(step.Name, settings);
			}
			return holder;
		}

		private static void InitializeSettingsForStep(
			string stepClassName,
			IDictionary<string, IDictionary<string, string>> settings)
		{
			// An existing entry is kept, so settings already stored for a step survive repeated
			// calls.
			if (settings.ContainsKey(stepClassName))
				return;

			settings[stepClassName] = new Dictionary<string, string>();
		}
	}
}
