/*
 * Adapts a read delegate that returns T to the non-generic FieldReader base by wrapping it in a
 * lambda, so the typed result is passed on as object.
 */
namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System;
	using VELMELIA.Communicator;
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;

	using FieldId = VELMELIA.Communicator.FieldId;

	internal class FieldReader<T> : FieldReader
	{
		public FieldReader(FieldId fieldId, Func<IxvaroExportDocument, IxvaroCase, T> reader, Type type)
			: base(fieldId, (document, ixvaroCase) => reader(document, ixvaroCase), type)
		{
		}
	}
}
