/*
 * Marks case inventory items as NIST-listed by matching their SHA-1 hashes against EdaNsrlHashes
 * in a separate NIST database. IdentifyNistItems runs the batch pass after checking the case
 * setting and IsConfigured. SetNistForAllDocuments copies family-parent hashes to a temp table on
 * the NIST connection, flags the matches there, then copies the changed flags back through a temp
 * table on the case connection and applies them to whole families. Source counts and a timestamp
 * are refreshed afterwards. IsNist answers single lookups, and every method shares one command
 * field that Cancel aborts.
 */
#region Using Statements

using System;
using System.Data;
using System.Data.Common;
using IXVARO.Eda.Data;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.NistConfiguration;

using Microsoft.Data.SqlClient;

#endregion

namespace IXVARO.Eda.Filters
{
	public class NistHashProvider : DataManagerBase, IDisposable
	{
		private const string TEMP_NISTID_TABLE_NAME = "#TempNistHashLookup";
		private const string TEMP_CASE_NIST_TABLE_NAME = "#TempCaseNistLookup";
		private bool _isCancelled;
		/// <summary>
		/// Null until IsConfigured first runs, then caches its answer for the life of the instance.
		/// </summary>
		private bool? _isConfigured;
		private string _nistConnectString;
		/// <summary>
		/// Each step replaces this shared field with its own command, so Cancel reaches whichever
		/// command is current.
		/// </summary>
		private SqlCommand _sqlCommand;
		/// <summary>
		/// Only IsNist opens and keeps this connection, and Dispose closes it.
		/// </summary>
		private SqlConnection _sqlConnection;
		private bool _isDisposed;

		public NistHashProvider( IEdaCase edaCase ) : base( edaCase )
		{
		}

		public bool IsConfigured
		{
			get
			{
				// Evaluated once: a blank connection string gives false without touching the
				// database; otherwise the NIST store decides.
				if (!_isConfigured.HasValue)
				{
					if (!GetNistConnectionString())
					{
						_isConfigured = false;
						return false;
					}

					var nistStore = new NistStore( _nistConnectString );
					_isConfigured = nistStore.GetIsNistConfigured();
				}
						
				return _isConfigured.Value;
			}
		}

		public bool IsEnabled
		{
			get { return EdaCase.Properties.NistIdentificationEnabled; }
		}

		public void Cancel()
		{
			// The batch methods treat a DbException saying the operation was cancelled by user as
			// a cancel, and the flag stops their later phases.
			_sqlCommand?.Cancel();
			_isCancelled = true;
		}

		public void IdentifyNistItems()
		{
			bool errors = false;
			try
			{
				if ( !IsEnabled )
				{
					Log.Info( "NIST processing is not enabled for this case." );
					return;
				}

				if ( !IsConfigured )
				{
					Log.Info( "NIST is not configured for this case." );
					return;
				}

				var docsUpdated = false;
				if ( !_isCancelled )
				{
					Log.Info( "Starting NIST process ..." );

					docsUpdated = SetNistForAllDocuments();
					if ( !docsUpdated )
						Log.Info( "No NIST updates to perform." );
				}

				// Source counts and the timestamp are refreshed only when flags changed, and a
				// cancel arriving before this point skips them.
				if ( docsUpdated && !_isCancelled )
				{
					Log.Info( "Updating source counts for NISTed documents." );
					UpdateSourcesNistCounts();
				}

				if ( docsUpdated && !_isCancelled )
				{
					Log.Info( "Updating the timestamp to force filter resolution." );
					EdaCase.TimeStamps.SetTimeStamp( Repositories.TimeStampRepository.TimeStampKeys
						.HACK_Inventory_LastUpdated );
				}
			}
			catch ( Exception exc )
			{
				errors = true;
				Log.Error( exc.ToLogMessage( 20 ) );
				// Rethrown after logging, and the finally block still reports the run as completed
				// or canceled with errors.
				throw;
			}
			finally
			{
				Log.Info( $"NIST processing {( _isCancelled ? "canceled" : "completed" )}{( errors ? " with errors" : "" )}." );
			}
		}

		public bool IsNist( string sha1 )
		{
			if ( !IsConfigured )
				return false;

			try
			{
				// The connection is created once and reopened if closed, so repeated lookups share
				// it.
				if ( null == _sqlConnection )
				{
					_sqlConnection = GetNistConnection();
				}
				else if ( _sqlConnection.State != ConnectionState.Open )
				{
					_sqlConnection.Open();
				}

				// Rebuilt when absent or when another method left the field bound to a different
				// connection.
				if ( null == _sqlCommand || _sqlCommand.Connection != _sqlConnection )
				{
					_sqlCommand = new SqlCommand( "SELECT TOP(1) 1 FROM EdaNsrlHashes WHERE [Sha1Hash]=@DocHash", _sqlConnection );
					_sqlCommand.Parameters.Add( new SqlParameter( "@DocHash", SqlDbType.VarChar ) );
				}

				_sqlCommand.Parameters[ "@DocHash" ].Value = sha1;
				using ( var reader = _sqlCommand.ExecuteReader() )
				{
					// True only when a row comes back. Any exception is logged and also yields
					// false, so errors read as not NIST.
					return reader.HasRows && reader.Read() && ( 1 == reader.GetInt32( 0 ) );
				}
			}
			catch ( Exception exc )
			{
				Log.Error( "Error determining NIST status of {0}.  Details: {1}.", sha1, exc );
				return false;
			}
		}

		public void UpdateSourcesNistCounts()
		{
			try
			{
				using ( var edacContext = GetConnection() )
				{
					// Counts, for each source, its inventory items with Nist above zero. A
					// CommandTimeout of 0 sets no time limit.
					_sqlCommand =
						new SqlCommand( string.Empty, edacContext )
						{
							CommandText = "UPDATE Sources SET Nisted = ( SELECT COUNT(Nist) AS NistedCount FROM InventoryItems WHERE Nist > 0 AND Sources.Id = InventoryItems.SourceId )",
							CommandTimeout = 0
						};

					_sqlCommand.ExecuteNonQuery();
				}
			}
			catch ( DbException exc )
			{
				if ( exc.Message.Contains( "Operation cancelled by user" ) )
				{
					Log.Info( "Exiting -- Operation cancelled by user." );
					return;
				}

				Log.Error( "Fatal exception in NIST processing.  Details: {0}.", exc.ToString() );
				throw;
			}
			catch ( Exception exc )
			{
				Log.Error( "Fatal exception in NIST processing.  Details: {0}.", exc.ToString() );
				throw;
			}
			finally
			{
				_sqlCommand?.Dispose();
				_sqlCommand = null;
			}
		}

		private SqlConnection GetNistConnection()
		{
			var nistConnection = new SqlConnection( _nistConnectString );
			nistConnection.Open();

			return nistConnection;
		}

		private bool GetNistConnectionString()
		{
			_nistConnectString = EdaCase.EdaEnvironment.SharedProperties.NistDatabaseRaw;
			return !string.IsNullOrWhiteSpace( _nistConnectString );
		}

		private bool SetNistForAllDocuments()
		{
			var docs = new DataTable();
			var modified = new DataTable();

			try
			{
				using ( var edacConnection = GetConnection() )
				using ( var nistConnection = GetNistConnection() )
				{
					// Only family parents, whose Id equals FamilyPid, with a hash longer than one
					// character are checked. The constant 0 fills the Changed column.
					_sqlCommand =
						new SqlCommand( string.Empty, edacConnection )
						{
							CommandText =
								"SELECT [Id], [Sha1Hash], [Nist], 0 " +
								"FROM InventoryItems " +
								"WHERE [Id] = [FamilyPid] " +
								"AND LEN([Sha1Hash]) > 1",
							CommandTimeout = 0
						};

					using ( var reader = _sqlCommand.ExecuteReader() )
					{
						// An empty case returns false, so IdentifyNistItems skips the count and
						// timestamp updates.
						if ( !reader.HasRows )
							return false;
						docs.Load( reader );
					}

					_sqlCommand.Dispose();

					_sqlCommand = new SqlCommand(
						"\r\n"
						+ "IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' "
						+ "AND TABLE_NAME = '#TempNistHashLookup'))\r\n"
						+ "BEGIN\r\n"
						+ "    DROP TABLE [dbo].[#TempNistHashLookup]\r\n"
						+ "END\r\n",
						nistConnection );
					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					// A # table belongs to the session of nistConnection, so the bulk copy and the
					// updates below must use that same connection.
					_sqlCommand = new SqlCommand(
						"\r\n"
						+ "CREATE TABLE [dbo].[#TempNistHashLookup]\r\n"
						+ "(\r\n"
						+ "[InventoryItemID] INT NOT NULL,\r\n"
						+ "[Sha1Hash] VARCHAR(40),\r\n"
						+ "[Nist]     INT NOT NULL,\r\n"
						+ "[Changed]  BIT NOT NULL,\r\n"
						+ "CONSTRAINT[PK_#TempNistHashLookup] PRIMARY KEY CLUSTERED([InventoryItemID] ASC)\r\n"
						+ ");\r\n",
						nistConnection );

					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					// With no column mappings SqlBulkCopy maps by position, so Id, Sha1Hash, Nist
					// and 0 land in InventoryItemID, Sha1Hash, Nist and Changed.
					using ( var bulkCopy = new SqlBulkCopy( nistConnection ) )
					{
						bulkCopy.BulkCopyTimeout = 0;
						bulkCopy.DestinationTableName = TEMP_NISTID_TABLE_NAME;
						bulkCopy.WriteToServer( docs );
					}

					if ( _isCancelled )
						return false;

					// Every row whose hash is in EdaNsrlHashes becomes Nist 1 and Changed 1, even
					// if it was already 1.
					_sqlCommand = new SqlCommand( string.Empty, nistConnection )
					{
						CommandText =
							"UPDATE TNT SET [Nist]=1, [Changed]=1 " +
							"FROM #TempNistHashLookup TNT JOIN [dbo].[EdaNsrlHashes] ENH ON TNT.[Sha1Hash] = ENH.[Sha1Hash]",
						CommandTimeout = 0
					};

					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					// Rows still at Changed 0 but holding Nist 1 carry a flag the hash list no
					// longer backs. For example, an item stored with Nist 1 whose hash has no
					// match ends as Nist 0, Changed 1.
					_sqlCommand = new SqlCommand( string.Empty, nistConnection )
					{
						CommandText =
							"UPDATE #TempNistHashLookup SET [Nist]=0, [Changed]=1 WHERE [Nist]=1 AND [Changed]=0",
						CommandTimeout = 0
					};
					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					_sqlCommand = new SqlCommand( string.Empty, nistConnection )
					{
						CommandText =
							"SELECT [InventoryItemID], [Nist] FROM #TempNistHashLookup WHERE [Changed]=1",
						CommandTimeout = 0
					};
					// If nothing changed, the method returns false before touching the case
					// database.
					using ( var reader = _sqlCommand.ExecuteReader() )
					{
						if ( !reader.HasRows )
							return false;
						modified.Load( reader );
					}

					_sqlCommand.Dispose();

					_sqlCommand = new SqlCommand(
						"\r\n"
						+ "IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' "
						+ "AND TABLE_NAME = '#TempCaseNistLookup'))\r\n"
						+ "BEGIN\r\n"
						+ "    DROP TABLE [dbo].[#TempCaseNistLookup]\r\n"
						+ "END\r\n",
						edacConnection );
					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					// This temp table lives on edacConnection's session, so the final join in the
					// case database can see it.
					_sqlCommand = new SqlCommand(
						"\r\n"
						+ "CREATE TABLE [dbo].[#TempCaseNistLookup]\r\n"
						+ "(\r\n"
						+ "[InventoryItemID] INT NOT NULL,\r\n"
						+ "[Nist]     INT NOT NULL,\r\n"
						+ "CONSTRAINT[PK_#TempCaseNistLookup] PRIMARY KEY CLUSTERED([InventoryItemID] ASC)\r\n"
						+ ");\r\n",
						edacConnection );
					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();

					using ( var bulkCopy = new SqlBulkCopy( edacConnection ) )
					{
						bulkCopy.BulkCopyTimeout = 0;
						bulkCopy.DestinationTableName = TEMP_CASE_NIST_TABLE_NAME;
						bulkCopy.WriteToServer( modified );
					}

					if ( _isCancelled )
						return false;

					// Joining on FamilyPid copies each parent's flag to every item in its family,
					// children included.
					_sqlCommand = new SqlCommand( string.Empty, edacConnection )
					{
						CommandText =
							"UPDATE II SET II.[Nist] = TNT.[Nist] " +
							"FROM dbo.InventoryItems II JOIN #TempCaseNistLookup TNT ON II.[FamilyPid] = TNT.[InventoryItemID]",
						CommandTimeout = 0
					};
					_sqlCommand.ExecuteNonQuery();
					_sqlCommand.Dispose();
					_sqlCommand = null;

					nistConnection.Close();
					edacConnection.Close();
				}
			}
			catch ( DbException exc )
			{
				// A user cancel is reported as no update rather than as an error.
				if ( exc.Message.Contains( "Operation cancelled by user" ) )
				{
					Log.Info( "Exiting -- Operation cancelled by user." );
					return false;
				}

				Log.Error( "Fatal exception in NIST processing.  Details: {0}.", exc.ToString() );
				throw;
			}
			catch ( Exception exc )
			{
				Log.Error( "Fatal exception in NIST processing.  Details: {0}.", exc.ToString() );
				throw;
			}
			finally
			{
				_sqlCommand?.Dispose();
			}

			return true;
		}

		#region Dispose Pattern
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			if ( _isDisposed )
				return;

			if ( disposing )
			{
				// Only the shared command and IsNist's connection are released here, since the
				// other connections are closed by their using blocks.
				_sqlCommand?.Dispose();
				_sqlConnection?.Close();
			}

			_isDisposed = true;
		}
		#endregion
	}
}
