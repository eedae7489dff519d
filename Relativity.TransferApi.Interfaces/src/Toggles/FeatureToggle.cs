namespace Relativity.TransferApi.Interfaces.Toggles
{
	/// <summary>
	/// The base class for any toggle to inherit.
	/// Use <see cref="FeatureToggle.Enabled"/> to enable the feature.
	/// </summary>
	public abstract class FeatureToggle
	{
		/// <summary>
		/// Whether the feature is enabled.
		/// </summary>
		public bool Enabled { get; protected internal set; }

		/// <summary>
		/// The unique toggle name.
		/// </summary>
		public string Name => GetType().Name;
	}
}
