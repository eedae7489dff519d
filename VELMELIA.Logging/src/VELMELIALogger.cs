using System.Collections.Concurrent;

namespace VELMELIA.Logging
{
	/// <summary>
	/// Holds the target that <see cref="Log"/> writes to, and other targets kept by name.
	/// </summary>
	public sealed class VELMELIALogger
	{
		private readonly ConcurrentDictionary<string, ILogTarget> _targets = new ConcurrentDictionary<string, ILogTarget>();
		private ILogTarget _default = new BitBucketLogTarget();

		/// <summary>
		/// The target every <see cref="Log"/> call goes to; setting null restores the bit bucket.
		/// </summary>
		public ILogTarget Default
		{
			get => _default;
			set => _default = value ?? new BitBucketLogTarget();
		}

		public ILogTarget this[string name]
		{
			get => _targets.TryGetValue(name, out var target) ? target : null;
			set => _targets[name] = value;
		}
	}
}
