/*
 * Stores version, tenant id and tenant name as strings that start empty and reject null on
 * assignment.
 */
using System;

namespace Relativity.TransferApi.Interfaces.Dto
{
	public class RelativityInfo
	{
		private string _tenantId;

		private string _tenantName;

		private string _version;

		public RelativityInfo()
		{
			this.Version = string.Empty;
			this.TenantId = string.Empty;
			this.TenantName = string.Empty;
		}

		public string Version
		{
			get { return this._version; }
			set { this._version = value ?? throw new ArgumentNullException(nameof(this.Version)); }
		}

		public string TenantId
		{
			get { return this._tenantId; }
			set { this._tenantId = value ?? throw new ArgumentNullException(nameof(this.TenantId)); }
		}

		public string TenantName
		{
			get { return this._tenantName; }
			set { this._tenantName = value ?? throw new ArgumentNullException(nameof(this.TenantName)); }
		}

		/// <summary>
		/// True only when all three strings are empty; a single non-empty field, such as TenantId
		/// set to any value, makes it false, and so makes RelativityContext.IsEmpty false.
		/// </summary>
		internal bool IsEmpty => string.IsNullOrEmpty(this.Version) && string.IsNullOrEmpty(this.TenantId) && string.IsNullOrEmpty(this.TenantName);
	}
}
