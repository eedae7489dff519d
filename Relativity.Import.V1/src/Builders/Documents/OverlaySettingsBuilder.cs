/*
 * Builds the first stage of a document import: the overlay mode, then a key field and multi-field
 * overlay behaviour. It then hands the shared ImportDocumentSettings to the native stage. Only the
 * two overlay modes create an OverlaySettings; WithAppendMode runs no lambda and leaves Overlay
 * null. The key-field and behaviour methods write into Overlay, so they depend on one of those two
 * modes having run.
 */
using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class OverlaySettingsBuilder : IWithOverlayMode, IWithKeyField, IWithMultiFieldOverlayBehaviour, IFinalInnerBuilder
	{
		private readonly ImportDocumentSettings _importDocumentSettings;

		internal OverlaySettingsBuilder(ImportDocumentSettings importDocumentSettings)
		{
			_importDocumentSettings = importDocumentSettings;
		}

		public IWithNatives WithAppendMode()
		{
			return new NativeSettingsBuilder(_importDocumentSettings);
		}

		public IWithNatives WithAppendOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> nestedBuilderAction)
		{
			_importDocumentSettings.Overlay = new OverlaySettings { Mode = OverlayMode.AppendOverlay };

			// The lambda's result is discarded; only its writes to Overlay matter.
			nestedBuilderAction(this);

			return new NativeSettingsBuilder(_importDocumentSettings);
		}

		public IWithNatives WithOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> builder)
		{
			_importDocumentSettings.Overlay = new OverlaySettings { Mode = OverlayMode.Overlay };

			builder(this);

			return new NativeSettingsBuilder(_importDocumentSettings);
		}

		public IWithMultiFieldOverlayBehaviour WithDefaultKeyField()
		{
			return this;
		}

		public IWithMultiFieldOverlayBehaviour WithKeyField(string keyField)
		{
			_importDocumentSettings.Overlay.KeyField = keyField;
			return this;
		}

		public IFinalInnerBuilder WithoutMultiFieldOverlayBehaviour()
		{
			// MultiFieldOverlayBehaviour is left at its enum default.
			// WithDefaultMultiFieldOverlayBehaviour instead sets UseRelativityDefaults explicitly.
			return this;
		}

		public IFinalInnerBuilder WithDefaultMultiFieldOverlayBehaviour()
		{
			_importDocumentSettings.Overlay.MultiFieldOverlayBehaviour = MultiFieldOverlayBehaviour.UseRelativityDefaults;

			return this;
		}

		public IFinalInnerBuilder WithMultiFieldOverlayBehaviour(MultiFieldOverlayBehaviour multiFieldOverlayBehaviour)
		{
			_importDocumentSettings.Overlay.MultiFieldOverlayBehaviour = multiFieldOverlayBehaviour;
			return this;
		}
	}
}
