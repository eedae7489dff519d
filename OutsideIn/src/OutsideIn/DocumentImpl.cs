using System;
using System.Collections.Generic;
using System.IO;
using OILink;
using OILink.API;
using OutsideIn.Annotations;
using OutsideIn.Common;
using OutsideIn.Common.Interface;
using OutsideIn.Options;
using Relativity.Logging;

namespace OutsideIn
{
	/// <summary>
	/// 	<para>
	/// 		Provides main functionality to process a document
	/// 			(i.e. open sub-documents, archive nodes and objects, get file id, annotations, etc.).
	/// 	</para>
	/// </summary>
	internal class DocumentImpl : OptionsCacheImpl, Document
	{
		private const uint OPENDOCUMENT_ARCHIVEONLY = 67108864u;
		private const uint OPENDOCUMENT_CONTINUEONFAILURE = 2147483648u;
		protected const int FIXED_TIMEOUT = 10000;
		protected const int IGNORE_PULSETIMEOUT = 0;

		protected IOILinkFactory _OILinkFactory;
		private IGetTreeResponse m_archive;
		private bool m_bRetrievedTree;
		protected DocTypeValue m_doctype;
		protected bool m_ProcessInterrupted;
		private int m_OILinkProcessId;
		protected int m_OILinkUsageAge;
		protected MetricsCollector _ExportMetrics;
		private int m_ProcessReferenceCounter;
		private bool _IsThreadInterrupted;

		public ExporterType ExpType
		{
			get
			{
				return _OILinkConfig.ExpType;
			}
		}

		/// <summary>
		/// Protected constructor for Document. Should be used only by internal code. Construct given 
		/// an OILinkFactory to use for generating OILink processes. OILink settings are with the 
		/// IOILInkConfiguration object.
		/// </summary>
		/// <param name="oilinkFactory">OILink factory to use to generate OILink processes for conversion work.</param>
		/// <param name="oilinkConfig">Object containing OILink process configuration.</param>
		internal DocumentImpl( IOILinkFactory oilinkFactory, IOILinkConfiguration oilinkConfig )
		{
			_OILinkFactory = oilinkFactory;
			_OILinkConfig = oilinkConfig;
			if ( oilinkConfig == null )
			{
				throw new ArgumentNullException("oilinkConfig", "Configuration object was null");
			}
			Init();
		}

		/// <summary>
		/// Create a copy of the Document.
		/// </summary>
		internal DocumentImpl( Document Original ) : base(( OptionsCacheImpl ) Original)
		{
			_OILinkFactory = ( ( DocumentImpl ) Original )._OILinkFactory;
			_OILinkConfig = ( ( DocumentImpl ) Original )._OILinkConfig;
			if ( _OILinkConfig == null )
			{
				throw new ArgumentNullException("oilinkConfig", "Configuration object was null");
			}
			Init();
		}



		private void Init()
		{
			IOILinkStatus status = null;
			// The factory must report the engine as available before the monitor is told of a new
			// user.
			status = _OILinkFactory.Init( _OILinkConfig );

			if ( ! ( status.isAvailable() ) )
			{
				throw new OutsideInException( status.getProblem() );
			}
			OILinkMonitor.use();

			m_doctype = DocTypeValue.ParentDoc;
		}



		/// <summary>
		/// The copy shares the handle and link. Its type is Copy, so CloseDocHandle never closes
		/// the shared handle through it.
		/// </summary>
		protected DocumentImpl( DocumentImpl doc )
		{
			m_doctype = DocTypeValue.Copy;
			m_hdoc = doc.m_hdoc;
			m_lnk = doc.m_lnk;
		}



		private DocumentImpl( DocTypeValue doctype )
		{
			m_doctype = doctype;
			m_hdoc = null;
		}



		/// <summary>
		/// Child documents share the parent's process link and get their own handle. They start
		/// clean so OpenDocument keeps this handle instead of reopening a source.
		/// </summary>
		protected DocumentImpl( DocumentImpl parentdoc, int nSubId, SubDocumentIdentifierTypeValue idType ) : base(parentdoc)
		{
			m_lnk = parentdoc.m_lnk;
			m_hdoc = m_lnk.DAOpenSubdocumentById( parentdoc.m_hdoc, nSubId, ( int ) idType );

			m_bDirtyFlag = false;
			m_doctype = DocTypeValue.SubDoc;

			SetOptions( m_hdoc, OptionScopeValue.Input );
		}



		protected DocumentImpl( DocumentImpl parentdoc, int dwRecordNum ) : base(parentdoc)
		{
			m_lnk = parentdoc.m_lnk;
			m_hdoc = m_lnk.DAOpenTreeRecord( parentdoc.m_hdoc, dwRecordNum );

			m_bDirtyFlag = false;
			m_doctype = DocTypeValue.ArchiveNode;

			SetOptions( m_hdoc, OptionScopeValue.Input );
		}



		protected DocumentImpl( DocumentImpl parentdoc, SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4 ) : base(parentdoc)
		{
			m_lnk = parentdoc.m_lnk;
			m_hdoc = m_lnk.DAOpenDocumentObject( parentdoc.m_hdoc, (int) objType, data1, data2, data3, data4 );

			m_bDirtyFlag = false;
			m_doctype = DocTypeValue.Object;

			SetOptions( m_hdoc, OptionScopeValue.Input );
		}



		protected DocumentImpl( DocumentImpl parentdoc, uint flags, uint data1, uint data2 ) : base(parentdoc)
		{
			m_lnk = parentdoc.m_lnk;
			m_hdoc = m_lnk.DAOpenTreeRecord( parentdoc.m_hdoc, (int) flags, (int) data1, (int) data2 );

			m_bDirtyFlag = false;
			m_doctype = DocTypeValue.ArchiveNode;

			SetOptions( m_hdoc, OptionScopeValue.Input );
		}



		public override OptionsCache SetSourceFile( FileInfo file )
		{
			base.SetSourceFile(file);
			// Changing the source marks the document dirty, so the next operation closes the old
			// handle and opens the new source.
			m_bDirtyFlag = true;

			return this;
		}



		public override OptionsCache SetSourceFile( Stream file, string Filename )
		{
			m_bDirtyFlag = true;
			return base.SetSourceFile(file, Filename);
		}



		public override OptionsCache SetSourceFile( Stream file )
		{
			m_bDirtyFlag = true;
			return base.SetSourceFile(file);
		}



		public override OptionsCache SetSourceFile( string filename )
		{
			m_bDirtyFlag = true;
			return base.SetSourceFile(filename);
		}



		public override OptionsCache SetOpenForNonSequentialAccess( bool bOpenForNonSequentialAccess )
		{
			base.SetOpenForNonSequentialAccess(bOpenForNonSequentialAccess);
			m_bDirtyFlag = true;

			return this;
		}



		protected bool IsOiLinkProcessAlive()
		{
			// The interrupted flag from the last monitor release is passed to exactly one liveness
			// check and then cleared. A second check in a row always passes false.
			bool rval = m_lnk != null && m_lnk.isAlive( _IsThreadInterrupted );
			_IsThreadInterrupted = false;

			return rval;
		}



		protected void verifyOILinkRunning()
		{
			if ( ! ( IsOiLinkProcessAlive() ) )
			{
				// A handle that belonged to the dead process is unusable. Setting the dirty flag
				// makes OpenDocument reopen the source on the new process.
				if ( m_hdoc != null )
				{
					m_bDirtyFlag = true;
				}

				m_hdoc = null;

				// Any MaxOILinkAge other than 200 is accepted only when ApplicationName starts
				// with "OITesting.". Everyone else gets a test-only exception before any process
				// is acquired.
				if ( m_srcInfo.exporterOpts.MaxOILinkAge != SourceFileInfo.OILINK_DEFAULT_RESET_THRESHOLD && ! ( ApplicationName.StartsWith("OITesting.") ) )
				{
					throw new OutsideInTestOnlyFeatureException("TestingMaxOILinkAge");
				}

				// An age limit of 1 always starts a fresh process and bypasses the monitor's pool
				// of idle processes.
				if ( m_srcInfo.exporterOpts.MaxOILinkAge == 1 )
				{
					m_lnk = _OILinkFactory.GetNewOILink(_OILinkConfig);
					m_ProcessInterrupted = false;
				}
				else
				{
					// Other limits first try to reuse a pooled process for this configuration and
					// start a new one only when the pool has none.
					m_lnk = ( IOILink ) OILinkMonitor.getProcessOwner(_OILinkConfig);
					m_ProcessInterrupted = false;

					if ( m_lnk == null )
					{
						m_lnk = _OILinkFactory.GetNewOILink(_OILinkConfig);
					}
				}

				if ( m_lnk != null )
				{
					m_OILinkProcessId = m_lnk.NativeProcessId;
					m_lnk.ConversionId = m_cumulativeInfo.exporterOpts.ConversionId;

					OutsideInGlobals.Logger?.LogVerbose("Using OILink {@ProcessId} with age {@Age}",
						m_lnk.NativeProcessId, m_lnk.getAge() );
				}
			}
			else
			{
				WriteDebugString("In verifyOILinkRunning - re-using oilink with process: " + m_lnk );
			}
		}



		/// <summary>
		/// Not part of published API
		/// </summary>
		/// <param name="ex"></param>
		protected void HandleOILinkError( OILinkErrorCodeException ex )
		{
			try
			{
				OILinkSccErr.ErrorHandling errHandlingMethod = ex.getSccErr().ErrorHandlingMethod;
				// Only the two restart methods act here; any other handling method leaves the
				// process as it is.
				switch ( errHandlingMethod )
				{
					case OILinkSccErr.ErrorHandling.RestartOILink:
						ResetOILinkProcess( false );
						break;
					case OILinkSccErr.ErrorHandling.CloseFilesAndRestartOILink:
						ResetOILinkProcess( true );
						break;
				}
			}
			catch ( Exception ) { }
		}



		/// <summary>
		/// Resets OILink to a new process
		/// </summary>
		/// <exception cref="OutsideInException"></exception>
		protected virtual void ResetOILinkProcess( bool bCloseHandles )
		{
			// Remembers whether a document was open so the reopen request survives the reset
			// through the dirty flag below.
			bool previousHandle = false;
			if ( m_hdoc != null )
			{
				previousHandle = true;
			}

			if ( bCloseHandles )
			{
				try
				{
					BeforeProcess(FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);
					CloseDocHandle();
				}
				finally
				{
					AfterProcess();
				}
			}
			if ( IsOiLinkProcessAlive() )
			{
				WriteDebugString("In ResetOILinkProcess in Document - getting ready to kill the process " + m_lnk );
				// The process is removed from the monitor before it is ended, so the monitor never
				// hands out a process that is being killed.
				OILinkMonitor.RemoveProcess( m_lnk );
				m_lnk.endProcess();
			}
			else
			{
				WriteDebugString("In ResetOILinkProcess in Document - Not killing the process " + m_lnk );
			}

			m_bDirtyFlag = previousHandle;
			m_hdoc = null;
			m_ProcessInterrupted = false;
			m_lnk = null;

			// Releases one outstanding hold through the normal path, then forces the count to zero
			// because the process it referred to is gone.
			if ( m_ProcessReferenceCounter != 0 )
			{
				AfterProcess();
			}
			m_ProcessReferenceCounter = 0;
		}



		protected void IncreaseOILinkAge( int count )
		{
			if ( m_lnk == null )
			{
				return;
			}
			m_lnk.increaseAge( count );
			// Only the root document recycles the process by age. Sub-documents, archive nodes and
			// objects share the parent's link, so killing it from them would pull it from under
			// the parent.
			if ( DocTypeValue.ParentDoc == m_doctype && m_lnk != null && m_lnk.getAge() >= m_srcInfo.exporterOpts.MaxOILinkAge )
			{
				// This calls endProcess, which removes from monitor cache, which allows a document with the same hash to create a new process
				try
				{
					WriteDebugString("In IncreaseOILinkAge - about to call ResetOILinkProcess due to age");
					OutsideInGlobals.Logger?.LogVerbose("Max age of {@Age} for OILink process {@processId} forcing a kill",
						m_lnk.getAge(),m_lnk.NativeProcessId);

					ResetOILinkProcess( true );
				}
				catch ( Exception ex )
				{
					throw new OutsideInException( "Error resetting oilink process - reason : " + ex.Message, ex );
				}
			}
		}



		/// <summary>
		/// For internal use only
		/// </summary>
		/// <exception cref="OutsideInException"></exception>
		protected virtual int OpenDocument()
		{
			verifyOILinkRunning();

			//Add new metrics to our dictionary
			if (_ExportMetrics != null && !_ExportMetrics.HasMetric("oi.version"))
			{
				m_lnk.SetMetricsDict(_ExportMetrics, GenerateOutputHashMetric);
			}


			try
			{
				// The source is reopened only when a setter has marked it dirty or no handle
				// exists. Otherwise only the custom options are reapplied to the open handle.
				if ( m_bDirtyFlag || m_hdoc == null )
				{
					if ( m_hdoc != null )
					{
						Close_Internal();
						m_hdoc = null;
					}

					if ( m_srcInfo.m_srcFileType == IO_FILETYPE.None )
					{
						throw new OutsideInException("No input document currently specified");
					}

					// Global options must be set before the document is opened. Input options can
					// only be set once a handle exists, on the line after the switch.
					SetOptions(null, OptionScopeValue.Global );
					SetCustomOptions();
					// The open flags are the source format id (0 when no format is forced), with
					// the archive-only bit OR-ed in for non-sequential access. For example, an id
					// of 5 with non-sequential access gives 5 | 67108864 = 67108869.
					int DocumentFlags = m_srcInfo.exporterOpts.SourceFormat == null ? 0 : m_srcInfo.exporterOpts.SourceFormat.GetId();

					DocumentFlags |= ( ( m_cumulativeInfo.m_bOpenForNonSequentialAccess ) ? ( int ) OPENDOCUMENT_ARCHIVEONLY : 0 );

					// Assign our callback object to the link
					m_lnk.SetCallback( m_cumulativeInfo.m_callback );

					switch ( m_srcInfo.m_srcFileType )
					{
						case IO_FILETYPE.Name :
							WriteDebugString( " Value = " + m_ProcessReferenceCounter + "    : Open Document " + m_srcInfo.m_srcFile );
							m_hdoc = m_lnk.DAOpenDocument( m_srcInfo.m_srcFile, DocumentFlags );
							break;
						case IO_FILETYPE.Stream :
							m_hdoc = m_lnk.DAOpenDocument( m_srcInfo.m_srcStream, DocumentFlags, InputType.InputStream );
							break;
						case IO_FILETYPE.MemMapFile :
							m_hdoc = m_lnk.DAOpenDocument( m_srcInfo.m_srcMemMapFile, DocumentFlags );
							break;
					}


					m_doctype = DocTypeValue.ParentDoc;
					SetOptions( m_hdoc, OptionScopeValue.Input );

					m_bDirtyFlag = false;
				}
				else
				{
					SetCustomOptions();
				}
			}
			catch ( OILinkTimeOutException ex )
			{
				WriteDebugString("In OpenDocument() in DocImpl - OILinkTimeOutException caught");
				throw new OutsideInException(ex, OILinkSccErr.OILINK_EXPORTTIMEOUT);
			}
			catch ( OILinkTerminatedException)
			{
					throw;
			}
			catch ( OILinkErrorCodeException)
			{
				// Let the calling function handle this exception (ala the export function)
				throw;
			}
			catch ( OILinkException e )
			{
				// Common cause is the OI process dies due to memory allocation issues -- in that case pass a good message back to the calling app, otherwise just rethrow the OILink exception

				m_ProcessInterrupted = true;
				WriteDebugString("In OpenDocument() in DocImpl - OILinkException caught");

				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					m_ProcessInterrupted = true;
					WriteDebugString("In OpenDocument() in DocImpl - OILinkException caught - OI process was killed by the OS due to a fatal exception");

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				WriteDebugString("In OpenDocument() in DocImpl - OILinkException caught - rethrow");
				throw new OutsideInException( e.Message, e );
			}

			return 0;
		}



		/// <summary>
		/// Closes the document.
		/// </summary>
		/// <returns>none</returns>
		/// <exception cref="OutsideInException" />
		public virtual void Close()
		{
			WriteDebugString("In Close() document");
			// When the process was interrupted, no close request is sent; the link is simply
			// dropped at the end.
			if ( ! m_ProcessInterrupted )
			{
				try
				{
					BeforeProcess(FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);
					CloseDocHandle();
					return;
				}
				catch ( Exception )
				{
					// Catch exceptions to prevent problem in Dispose and Finalize
					return;
				}
				finally
				{
					AfterProcess();

					/*
					Only the root document gives its process back to the monitor, and only
					while the process is live so that the monitor has a known state at all times.
					*/
					if ( IsOiLinkProcessAlive() && DocTypeValue.ParentDoc == m_doctype)
					{
						WriteDebugString("In Close() in DocImpl - calling addProcessOwner on " + m_lnk );
						// The conversion id is cleared before pooling so the next document that
						// reuses this process does not carry it over.
						m_lnk.ConversionId = null;
						OILinkMonitor.addProcessOwner(m_lnk, _OILinkConfig);
						m_lnk = null;
					}
					else
					{
						WriteDebugString("In Close() in DocImpl - not calling addProcessOwner as m_lnk is null or dead");
					}
				}
			}

			m_lnk = null;
		}



		/// <summary>
		/// not implemented (currently does nothing)
		/// </summary>
		public virtual void Close_Internal()
		{
		}



		/// <summary>
		/// Closes the document handles (opened for document as a whole, document objects,
		///  sub-documnet, or archive handles)
		/// </summary>
		protected void CloseDocHandle()
		{
			try
			{
				if ( m_hdoc != null )
				{
					// Parent, sub-document, archive and object handles are closed here. Copy
					// handles are only dropped from this instance.
					switch ( m_doctype )
					{
						case DocTypeValue.ParentDoc :
						case DocTypeValue.SubDoc :
							m_lnk.DACloseDocument( m_hdoc, true );
							break;
						case DocTypeValue.ArchiveNode :
							m_lnk.DACloseTreeRecord( m_hdoc );
							break;
						case DocTypeValue.Object :
							m_lnk.DACloseDocument( m_hdoc, false );
							break;
					}


					m_hdoc = null;

					// Update OILink age
					IncreaseOILinkAge( m_OILinkUsageAge );
					m_OILinkUsageAge = 0;
				}
			}
			catch ( Exception e )
			{
				// This is here to handle the case where the OI process ID has been to some how killed (such as a memory leak causing the OI process to accupy all of the system memory).
				// We need to notify the user the process was killed so that they stop trying to use it.

				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					m_ProcessInterrupted = true;

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				throw new OutsideInException( e.Message );
			}
		}

		/// <summary>
		/// Performs OILink exposed DAGetFileId() request on the source data of the Document
		/// </summary>
		/// <returns></returns>
		public FileFormat GetFileId( FileIdInfoFlagValue dwFlags )
		{
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);

				//Add new metrics to our dictionary
				if (_ExportMetrics == null)
				{
					_ExportMetrics = new MetricsCollector();
				}

				OpenDocument();
				m_lnk.SetMetricsDict(_ExportMetrics,false);
				IOILinkFileIdResult FileIdResult = m_lnk.DAGetFileId( m_hdoc );
				// The normalized flag selects the normalized format id; any other flag value
				// returns the raw id.
				return ( dwFlags == FileIdInfoFlagValue.Normal? FileFormat.ForId(FileIdResult.NormalId) : FileFormat.ForId(FileIdResult.RawId) );
			}
			catch (OutsideInTestOnlyFeatureException)
			{
				throw;
			}
			catch ( Exception e )
			{
				WriteDebugString(" In GetFileId - exception caught");

				if ( m_ProcessInterrupted || ( ! ( IsOiLinkProcessAlive() ) ) )
				{
					WriteDebugString(" In GetFileId - exception caught and interrupted=true");

					m_ProcessInterrupted = true;

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				throw e;
			}
			finally
			{
				AfterProcess();
			}
		}

		private bool IsArchive()
		{
			// The tree is fetched once per open source and fetched again after the source changes.
			if ( !m_bRetrievedTree || m_bDirtyFlag )
			{
				try
				{
					OpenDocument();

					m_archive = m_lnk.DAGetTree( m_hdoc );
					m_bRetrievedTree = true;
				}
				catch ( OILinkErrorCodeException )
				{
					m_archive = null;
					m_bRetrievedTree = true;
				}
				catch ( Exception e )
				{
					throw new OutsideInException( e.Message, e );
				}
			}

			return ( m_archive != null );
		}


		/// <summary>
		/// Number of child nodes for archive
		/// </summary>
		/// <returns>Number of child nodes if an archive, 0 otherwise</returns>
		public int GetArchiveNodeCount()
		{
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);

				if ( IsArchive() )
				{
					return ( m_archive.Nodes.Count );
				}
			}
			finally
			{
				AfterProcess();
			}

			return 0;
		}

		public ArchiveNode GetArchiveNode( int nNodeNum )
		{
			ArchiveNode arcNode = null;
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);

				// An index at or past the node count, or a non-archive source, gives null rather
				// than an exception.
				if ( IsArchive() && nNodeNum < m_archive.Nodes.Count )
				{
					ITreeNode node = m_archive.Nodes[ nNodeNum ];
					arcNode = new ArchiveNode( nNodeNum, node.name, node.size, node.time, node.isDirectory );
				}
				else
				{
					arcNode = null;
				}
			}
			finally
			{
				AfterProcess();
			}

			return arcNode;
		}


		/// <summary>
		/// Save out an archive node to file
		/// </summary>
		/// <param name="nNodeNum">Index of an archive node</param>
		/// <param name="strFileName">Filename to write archive contents to</param>
		public void SaveArchiveNode( int nNodeNum, string strFileName )
		{
			FileInfo fileinfo = new FileInfo( strFileName );

			SaveArchiveNode( nNodeNum, fileinfo );
		}



		/// <summary>
		/// Save out an archive node to file
		/// </summary>
		/// <param name="ArcNode">ArchiveNode class object obtained from Document.GetArchiveNode</param>
		/// <param name="strFileName">Filename to write archive contents to</param>
		public void SaveArchiveNode( ArchiveNode ArcNode, string strFileName )
		{
			SaveArchiveNode( ArcNode.NodeNum, strFileName );
		}



		/// <summary>
		/// Save out an archive node to file
		/// </summary>
		/// <param name="nNodeNum">Index of an archive node</param>
		/// <param name="fileinfo">File information object</param>
		public void SaveArchiveNode( int nNodeNum, FileInfo fileinfo )
		{
			try
			{
				// Saving uses the configured export and pulse timeouts instead of the fixed 10000
				// used for quick queries.
				BeforeProcess(m_cumulativeInfo.exporterOpts.ExportTimeout, m_cumulativeInfo.exporterOpts.PulseTimeout);

				OpenDocument();

				m_lnk.DASaveTreeRecord( m_hdoc, nNodeNum, fileinfo );
			}
			catch ( Exception e )
			{
				// This is here to handle the case where the OI process ID has been to some how killed (such as a memory leak causing the OI process to accupy all of the system memory).
				// We need to notify the user the process was killed so that they stop trying to use it.

				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					m_ProcessInterrupted = true;

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				else
				{
					throw e;
				}
			}
			finally
			{
				AfterProcess();

				// Usage is counted in finally, so a failed save also ages the process.
				m_OILinkUsageAge++;
			}
		}



		/// <summary>
		/// Save out an archive node to file
		/// </summary>
		/// <param name="ArcNode">ArchiveNode class object obtained from Document.GetArchiveNode</param>
		/// <param name="fileinfo">File information object</param>
		public void SaveArchiveNode( ArchiveNode ArcNode, FileInfo fileinfo )
		{
			SaveArchiveNode( ArcNode.NodeNum, fileinfo );
		}



		public void SaveArchiveNode( uint flags, uint params1, uint params2, string strFileName )
		{
			FileInfo fileinfo = new FileInfo( strFileName );

			SaveArchiveNode( flags, params1, params2, fileinfo );
		}



		public void SaveArchiveNode( uint flags, uint params1, uint params2, FileInfo fileinfo )
		{
			try
			{
				BeforeProcess(m_cumulativeInfo.exporterOpts.ExportTimeout, m_cumulativeInfo.exporterOpts.PulseTimeout);

				// Addressing a record by flags and parameters requires the source to have been
				// opened for non-sequential access.
				if ( ! ( m_cumulativeInfo.m_bOpenForNonSequentialAccess ) )
				{
					throw new OutsideInException("Error : Opening for Nonsequential access is not set");
				}

				OpenDocument();

				m_lnk.DASaveTreeRecord( m_hdoc, ( int ) flags, ( int ) params1, ( int ) params2, fileinfo );
			}
			catch ( Exception e )
			{
				// This is here to handle the case where the OI process ID has been to some how killed (such as a memory leak causing the OI process to accupy all of the system memory).
				// We need to notify the user the process was killed so that they stop trying to use it.

				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					m_ProcessInterrupted = true;

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				else
				{
					throw e;
				}
			}
			finally
			{
				AfterProcess();

				m_OILinkUsageAge++;
			}
		}



		///<summary>
		/// Saves an input object of the given type to a file
		///</summary>
		///<param name="objType">an object type value</param>
		///<param name="data1">two object data for appropriate type; this may not apply</param>
		///<param name="data2">two object data for appropriate type; this may not apply</param>
		///<param name="data3">two object data for appropriate type; this may not apply</param>
		///<param name="data4">two object data for appropriate type; this may not apply</param>
		///<param name="strFileName">file to output the object</param>
		///<exception cref="OutsideInException"></exception>
		public void SaveInputObject( SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, String strFileName )
		{
			FileInfo fileinfo = new FileInfo( strFileName );

			SaveInputObject( objType, data1, data2, data3, data4, fileinfo );
		}

		///<summary>
		/// Gets the binary content of an object given object type
		///</summary>
		///<param name="objType">an object type value</param>
		///<param name="data1">two object data for appropriate type; this may not apply</param>
		///<param name="data2">two object data for appropriate type; this may not apply</param>
		///<param name="data3">two object data for appropriate type; this may not apply</param>
		///<param name="data4">two object data for appropriate type; this may not apply</param>
		///<param name="file">stream to write output to</param>
		///<exception cref="OutsideInException"></exception>
		public void SaveInputObject( SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, Stream file )
		{
			SaveInputObject( objType, data1, data2, data3, data4, null, file );
		}

		///<summary>
		/// Saves an input object of the given type to a file
		///</summary>
		///<param name="objType">an object type value</param>
		///<param name="data1">two object data for appropriate type; this may not apply</param>
		///<param name="data2">two object data for appropriate type; this may not apply</param>
		///<param name="data3">two object data for appropriate type; this may not apply</param>
		///<param name="data4">two object data for appropriate type; this may not apply</param>
		///<param name="fileinfo">FileInfo to output the object</param>
		///<exception cref="OutsideInException"></exception>
		public void SaveInputObject( SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, FileInfo fileinfo )
		{
			SaveInputObject( objType, data1, data2, data3, data4, fileinfo, null );
		}

		///<summary>
		/// Carries out the actual work of SaveInputObject.
		///</summary>
		///<param name="objType">an object type value</param>
		///<param name="data1">two object data for appropriate type; this may not apply</param>
		///<param name="data2">two object data for appropriate type; this may not apply</param>
		///<param name="data3">two object data for appropriate type; this may not apply</param>
		///<param name="data4">two object data for appropriate type; this may not apply</param>
		///<param name="fileinfo">FileInfo to output the object</param>
		///<param name="strm">Stream to output the object</param>
		///<exception cref="OutsideInException"></exception>
		/// Only one of fileinfo and strm is ever non-null.
		private void SaveInputObject( SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, FileInfo fileinfo, Stream strm )
		{
			try
			{
				BeforeProcess(m_cumulativeInfo.exporterOpts.ExportTimeout, m_cumulativeInfo.exporterOpts.PulseTimeout);

				OpenDocument();

				// The object handle is opened straight on the engine and is not wrapped in a
				// document, so none of the export options are applied to the binary save.
				IOIHandle subDocHandle = m_lnk.DAOpenDocumentObject( m_hdoc, ( int ) objType, data1, data2, data3, data4 );

				if ( subDocHandle == null )
				{
					throw new OutsideInException("No source document has been provided or the source document has already been closed");
				}

				// Don't set any options on this Sub-Document other than save options

				// We want to only pay attention to save options.  We do not want want any of the export options to affect binary save operation

				if ( strm == null )
				{
					m_lnk.DASaveInputObject( subDocHandle, fileinfo );
				}
				else
				{
					m_lnk.DASaveInputObject( subDocHandle, new StreamToBasicIO(strm, null, false) );
				}

				// The object handle is closed here because CloseDocHandle only tracks the main
				// handle.
				m_lnk.DACloseDocument( subDocHandle, false );
			}
			catch ( Exception e )
			{
				// This is here to handle the case where the OI process ID has been to some how killed (such as a memory leak causing the OI process to accupy all of the system memory).
				// We need to notify the user the process was killed so that they stop trying to use it.

				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					m_ProcessInterrupted = true;

					throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
				}
				else
				{
					throw e;
				}
			}
			finally
			{
				AfterProcess();
			}
			// Unlike the archive saves, usage is counted only when the save succeeded, since an
			// exception skips this line.
			m_OILinkUsageAge++;
		}

		///<summary>
		/// Retrieves object information for the current loaded document.  A valid document must
		/// be loaded first with the SetSourceFile method.
		///</summary>
		///<returns>An ObjectInfo instance containing the object info for the currently loaded object, or
		/// null if no object information is available for the object</returns>
		///<exception cref="OutsideInException">Thrown if a fatal internal error occurs in OutsideIn or if no object is loaded</exception>
		public ObjectInfo GetObjectInfo()
		{
			// Object information exists only for documents opened as embedded objects. Every other
			// document type returns null.
			if ( m_doctype == DocTypeValue.Object )
			{
				if ( ! ( IsOiLinkProcessAlive() ) )
				{
					throw new OutsideInException("Failed to get object info. OILink process is not running.");
				}

				try
				{
					BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT);

					IObjectInfo objInfo = m_lnk.DAGetObjectInfo( m_hdoc );

					if ( objInfo != null )
					{
						return new ObjectInfo( objInfo );
					}
				}
				finally
				{
					AfterProcess();
				}
			}

			return null;
		}



		public void AddTextHighlight( HighlightTextAnnotation textanno )
		{
			AddTextHighlight( textanno, null, null );
		}



		public void AddTextHighlight( HighlightTextAnnotation textanno, string Comment )
		{
			AddTextHighlight( textanno, Comment, null );
		}



		public void AddTextHighlight( HighlightTextAnnotation textanno, Dictionary<string, string> Properties )
		{
			AddTextHighlight( textanno, null, Properties );
		}



		public void AddTextHighlight( HighlightTextAnnotation textanno, string Comment, Dictionary<string, string> Properties )
		{
			m_srcInfo.m_highlights.Add( new HighlightData(textanno, Comment, Properties) );
		}



		public void InsertText( long StartCharCount, string Text, ColorInfo Foreground, ColorInfo Background )
		{
			InsertText( StartCharCount, Text, Foreground, Background, CharAttributeValues.Normal, CharAttributeValues.All );
		}



		public void InsertText( long StartCharCount, string Text, CharAttributeValues CharAttrs, CharAttributeValues CharMask )
		{
			InsertText( StartCharCount, Text, null, null, CharAttrs, CharMask );
		}



		public void InsertText( long StartCharCount, string Text, ColorInfo Foreground, ColorInfo Background, CharAttributeValues CharAttrs, CharAttributeValues CharMask )
		{
		}



		public void HideText( long StartCharCount, long EndCharCount )
		{
		}



		public void AddAreaHighlight( HighlightAreaAnnotation HiliteAreaAnno )
		{
			AddAreaHighlight( HiliteAreaAnno, null, null );
		}



		public void AddAreaHighlight( HighlightAreaAnnotation HiliteAreaAnno, string Comment )
		{
			AddAreaHighlight( HiliteAreaAnno, Comment, null );
		}



		public void AddAreaHighlight( HighlightAreaAnnotation HiliteAreaAnno, Dictionary<string, string> Properties )
		{
			AddAreaHighlight( HiliteAreaAnno, null, Properties );
		}



		public void AddAreaHighlight( HighlightAreaAnnotation HiliteAreaAnno, string Comment, Dictionary<string, string> Properties )
		{
			m_srcInfo.m_highlights.Add( new HighlightData(HiliteAreaAnno, Comment, Properties) );
		}



		public void AddStampAnnotation( StampAnnotation StampAnno )
		{
			AddStampAnnotation( StampAnno, null, null );
		}



		public void AddStampAnnotation( StampAnnotation StampAnno, string Comment )
		{
			AddStampAnnotation( StampAnno, Comment, null );
		}



		public void AddStampAnnotation( StampAnnotation StampAnno, Dictionary<string, string> Properties )
		{
			AddStampAnnotation( StampAnno, null, Properties );
		}



		public void AddStampAnnotation( StampAnnotation StampAnno, string Comment, Dictionary<string, string> Properties )
		{
			m_srcInfo.m_highlights.Add( new HighlightData(StampAnno, Comment, Properties) );
		}



		public void ApplyHighlights( string HiliteJsonData )
		{
			// A null payload is ignored, and the list is created on first use.
			if ( HiliteJsonData != null )
			{
				if ( m_srcInfo.m_HilitesJsonDataList == null )
				{
					m_srcInfo.m_HilitesJsonDataList = new List<string>();
				}

				m_srcInfo.m_HilitesJsonDataList.Add( HiliteJsonData );
			}
		}



		public void AddStampImage( Dictionary<string, FileInfo> stamps )
		{
			// Add an executed stamp object to the internal data structure
			if ( m_srcInfo.m_stampimages == null )
			{
				m_srcInfo.m_stampimages = new List<IStampImage>();
			}

			// Each key becomes one stamp entry, so the stamp name is the dictionary key.
			foreach ( string stampName in stamps.Keys )
			{
				m_srcInfo.m_stampimages.Add( new StampImage( stampName, stamps[ stampName ] ) );
			}
		}



		public void AddStampImage( Dictionary<string, Uri> stamps )
		{
			// Add an executed stamp object to the internal data structure
			if ( m_srcInfo.m_stampimages == null )
			{
				m_srcInfo.m_stampimages = new List<IStampImage>();
			}

			foreach ( string stampName in stamps.Keys )
			{
				m_srcInfo.m_stampimages.Add( new StampImage( stampName, stamps[ stampName ] ) );
			}
		}



		public virtual void RedactText( RedactAnnotation RedactAnno )
		{
			if ( m_srcInfo.m_Redactions == null )
			{
				m_srcInfo.m_Redactions = new List<RedactAnnotation>();
			}

			m_srcInfo.m_Redactions.Add( RedactAnno );
		}



		/// -----------------------------------------------------------------------------
		/// <summary>
		/// Helper for when we need to access a process for something, then we finish our interaction
		/// </summary>
		/// -----------------------------------------------------------------------------
		protected void BeforeProcess( int timeout, long pulseTimeOut )
		{
			// Reference count of nested process holds. Only the first hold (count 0 to 1) calls
			// the monitor, so a public method that calls OpenDocument or another held method
			// inside its own hold does not reach the monitor twice.
			if ( m_ProcessReferenceCounter == 0 )
			{
				OILinkMonitor.beforeProcess(timeout, pulseTimeOut);
			}

			m_ProcessReferenceCounter++;
		}



		/// -----------------------------------------------------------------------------
		/// <summary>
		/// Helper for when we finish our interaction with a process.
		/// </summary>
		/// -----------------------------------------------------------------------------
		protected void AfterProcess()
		{
			WriteDebugString(" m_ProcessReferenceCounter = " + m_ProcessReferenceCounter + "    AfterProcess called");

			// Extra releases at zero are ignored. This lets ResetOILinkProcess and the finally
			// blocks call this without checking the count first.
			if ( m_ProcessReferenceCounter == 0 )
			{
				return;
			}

			m_ProcessReferenceCounter--;

			if ( m_ProcessReferenceCounter < 0 )
			{
				WriteDebugString(" Value = " + m_ProcessReferenceCounter + "    : ************ PROBLEM ***************");
			}

			// Only the last release (count 1 to 0) reports back to the monitor. Its result is kept
			// so the next liveness check can pass it on.
			if ( m_ProcessReferenceCounter == 0 )
			{
				_IsThreadInterrupted = OILinkMonitor.afterProcess();
			}
		}



		protected void WriteDebugString( string message )
		{
		}



		public int GetNativeProcessId()
		{
			return m_OILinkProcessId;
		}
	}
}
