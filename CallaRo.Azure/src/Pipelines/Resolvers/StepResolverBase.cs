/*
 * Holds a table of step factories keyed by step type and resolves steps by the type's short name.
 * Subclasses register factories in their constructors through AddStep; GetInstance later runs the
 * matching factory, which builds a fresh step and records it in Components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CallaRo.Azure.Interfaces.Pipelines;
using CallaRo.Interfaces.ProgressReporting;
using PipelineFramework.Abstractions;

namespace CallaRo.Azure.Pipelines.Resolvers
{
	[ExcludeFromCodeCoverage]
	internal abstract class StepResolverBase : IPipelineStepsResolver<PipelinePayload, StepProgress>
	{
		private readonly List<IPipelineStep<PipelinePayload, StepProgress>> _steps;
		private readonly IDictionary<Type, Func<IPipelineStep<PipelinePayload, StepProgress>>> _stepTypesDictionary;

		protected StepResolverBase()
		{
			_stepTypesDictionary = new Dictionary<Type, Func<IPipelineStep<PipelinePayload, StepProgress>>>();
			_steps = new List<IPipelineStep<PipelinePayload, StepProgress>>();
		}

		public IEnumerable<Type> StepsTypes => _stepTypesDictionary.Keys;

		public IEnumerable<IPipelineStep<PipelinePayload, StepProgress>> Components => _steps;

		public T GetInstance<T>(string name) where T : class, IPipelineComponent
		{
			KeyValuePair<Type, Func<IPipelineStep<PipelinePayload, StepProgress>>> instanceEntry =
				_stepTypesDictionary.FirstOrDefault(x => x.Key.Name == name);
			if (instanceEntry.Key == null)
			{
				throw new ArgumentOutOfRangeException(nameof(name), string.Format(CallaRo.Interfaces.Properties.Resources.CouldNotResolveNameException, name));
			}

			// Each call invokes the factory again, so resolving the same name twice creates two
			// steps and adds both to Components.
			return (T)instanceEntry.Value.Invoke();
		}

		protected void AddStep<TComponent>(Func<TComponent> stepInstanceFactory) where TComponent : class, IPipelineStep<PipelinePayload, StepProgress>
		{
			// Dictionary.Add throws ArgumentException if a resolver registers the same step type
			// twice, so each type can appear at most once.
			_stepTypesDictionary.Add(typeof(TComponent), () =>
			{
				TComponent step = stepInstanceFactory();
				this._steps.Add(step);
				return step;
			});
		}
	}
}
