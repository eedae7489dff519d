/*
 * Pairs a source and a destination RelativityInfo, each starting as a fresh empty instance and
 * guarded so neither can be set to null; IsEmpty holds only when both sides report empty.
 */
using System;

namespace Relativity.TransferApi.Interfaces.Dto
{
	public class RelativityContext
	{
		private RelativityInfo _source;

		private RelativityInfo _destination;

		public RelativityContext()
		{
			this.Source = new RelativityInfo();
			this.Destination = new RelativityInfo();
		}

		public RelativityInfo Source
		{
			get { return this._source; }
			set { this._source = value ?? throw new ArgumentNullException(nameof(this.Source)); }
		}

		public RelativityInfo Destination
		{
			get { return this._destination; }
			set { this._destination = value ?? throw new ArgumentNullException(nameof(this.Destination)); }
		}

		internal bool IsEmpty => this.Source.IsEmpty && this.Destination.IsEmpty;
	}
}
