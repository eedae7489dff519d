/*
 * Holds feature toggles in memory, keyed by each toggle's runtime type. The toggle set is read
 * from the source lazily, on the first IsEnabled or UpdateToggle call, and after that only Enabled
 * flags change; no toggle can be added. Unknown types read as disabled, while updates of unknown
 * types throw.
 */
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Toggles
{
	internal sealed class InMemoryToggleProvider : IToggleProvider
	{
		private readonly Serilog.ILogger _logger;
		private readonly Lazy<IReadOnlyDictionary<Type, FeatureToggle>> _togglesConfiguration;

		public InMemoryToggleProvider(Serilog.ILogger logger, ITogglesSource source)
		{
			_logger = logger;
			// Lazy's default thread-safety mode runs Initialize once even if first calls arrive
			// concurrently.
			_togglesConfiguration = new Lazy<IReadOnlyDictionary<Type, FeatureToggle>>(() => Initialize(source));
		}

		public bool IsEnabled<T>() where T: FeatureToggle
		{
			bool isEnabled = false;
			// TryGetValue leaves toggle null for an unregistered type, so it reads as disabled and
			// nothing is logged.
			Toggles.TryGetValue(typeof(T), out FeatureToggle toggle);
			if (toggle != null)
			{
				isEnabled = toggle.Enabled;
				_logger.Information($"{toggle.Name} is {(isEnabled ? "enabled" : "disabled" )}.");
			}

			return isEnabled;
		}

		public void UpdateToggle(FeatureToggle featureToggle)
		{
			// The stored toggle is matched by the argument's runtime type and only its Enabled
			// flag is copied; the argument object itself is not stored.
			Type toggleType = featureToggle.GetType();
			SetToggleValue(toggleType, featureToggle.Enabled);
		}

		private void SetToggleValue(Type toggleType, bool isEnabled)
		{
			if (Toggles.ContainsKey(toggleType))
			{
				Toggles[toggleType].Enabled = isEnabled;
			}
			else
			{
				throw new KeyNotFoundException($"{toggleType} does not exist.");
			}
		}

		private Dictionary<Type, FeatureToggle> Initialize(ITogglesSource source)
		{
			_logger.Information($"Initializing feature toggles from {source.GetType().Name}");

			// Two toggles of the same type make ToDictionary throw, and that exception surfaces
			// from the first toggle lookup or update.
			return source.FeatureToggles
				.ToDictionary(toggle => toggle.GetType(),
					toggle => toggle);
		}
		private IReadOnlyDictionary<Type, FeatureToggle> Toggles => _togglesConfiguration.Value;
	}
}
