/*
 * Builds the overlay stage of an RDO import, then passes the shared ImportRdoSettings to the
 * field-mapping stage. The two overlay modes create an OverlaySettings with their mode and run the
 * lambda for the key field and multi-field behaviour. WithAppendMode runs no lambda and leaves
 * Overlay null.
 */
using System;
using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	public class OverlaySettingsBuilder : IWithOverlayMode, IWithKeyField, IWithMultiFieldOverlayBehaviour, IFinalInnerBuilder
	{
		private readonly ImportRdoSettings _importRdoSettings;

		internal OverlaySettingsBuilder(ImportRdoSettings importRdoSettings)
		{
			_importRdoSettings = importRdoSettings;
		}

		public IWithFields WithAppendMode()
		{
			return new FieldsSettingsBuilder(_importRdoSettings);
		}

		public IWithFields WithAppendOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> action)
		{
			_importRdoSettings.Overlay = new OverlaySettings { Mode = OverlayMode.AppendOverlay };

			// The lambda's result is discarded; only its writes to Overlay matter.
			action(this);
			return new FieldsSettingsBuilder(_importRdoSettings);
		}

		public IWithFields WithOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> action)
		{
			_importRdoSettings.Overlay = new OverlaySettings { Mode = OverlayMode.Overlay };

			action(this);
			return new FieldsSettingsBuilder(_importRdoSettings);
		}

		public IWithMultiFieldOverlayBehaviour WithDefaultKeyField()
		{
			return this;
		}

		public IWithMultiFieldOverlayBehaviour WithKeyField(string keyField)
		{
			// This writes into the OverlaySettings created by WithAppendOverlayMode or
			// WithOverlayMode. WithDefaultKeyField leaves KeyField null instead.
			_importRdoSettings.Overlay.KeyField = keyField;
			return this;
		}

		public IFinalInnerBuilder WithoutMultiFieldOverlayBehaviour()
		{
			// MultiFieldOverlayBehaviour is left at its enum default rather than set to
			// UseRelativityDefaults.
			return this;
		}

		public IFinalInnerBuilder WithDefaultMultiFieldOverlayBehaviour()
		{
			_importRdoSettings.Overlay.MultiFieldOverlayBehaviour = MultiFieldOverlayBehaviour.UseRelativityDefaults;

			return this;
		}

		public IFinalInnerBuilder WithMultiFieldOverlayBehaviour(MultiFieldOverlayBehaviour multiFieldOverlayBehaviour)
		{
			_importRdoSettings.Overlay.MultiFieldOverlayBehaviour = multiFieldOverlayBehaviour;
			return this;
		}
	}
}
