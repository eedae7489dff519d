/*
 * Converts source documents through a separate OILink engine process and collects per-file
 * conversion metrics. Export takes one of two paths. A document whose type is not ParentDoc gets a
 * single RunExport pass. Otherwise every entry of m_srcInfoList is converted in order: the first
 * entry opens the export handle, and later entries open the next document on that same handle
 * through the m_bNextFile branch of OpenDocument. Each engine call is wrapped in
 * BeforeProcess/AfterProcess, and afterwards the process is reset or dropped depending on whether
 * it is still alive. When the export finishes, CloseOutput closes the handle and the gathered
 * metrics are written as JSON to a sibling file, or to the start of an HTML5 output stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

using System.Threading.Tasks;

using OILink;
using OILink.API;
using OutsideIn.Options;
using OutsideIn.Annotations;
using OutsideIn.Common;
using OutsideIn.Common.Interface;
using static OutsideIn.Common.OutsideInGlobals;


namespace OutsideIn
{
	/// <summary>
	/// Extends DocumentImpl with export behaviour; the handle, metrics and flag fields below are
	/// shared by Export, RunExport, OpenDocument and CloseOutput.
	/// </summary>
	internal class ExporterImpl : DocumentImpl, Exporter
	{
		/// <summary>
		/// Handle returned by EXOpenExport. OpenDocument needs it to be non-null before it opens a
		/// follow-on file, and CloseOutput and ResetOILinkProcess set it back to null.
		/// </summary>
		private IOIHandle m_hExport = null;

        /// <summary>
        /// Combined status of the files converted so far; it is cleared when the first file of an
        /// export opens.
        /// </summary>
        private ExportStatus m_ExportStatus = null;

		/// <summary>
		/// Metrics collectors keyed by input file name, or by "InputN" when there is no name;
		/// recreated at the start of each Export call.
		/// </summary>
		private Dictionary<string, MetricsCollector> m_GroupExportMetrics = null;

		/// <summary>
		/// Sibling metrics JSON file; cleared at the start of Export and opened at most once per
		/// export by GetMetricsFile.
		/// </summary>
		private ICreateNewFileResponse apmJSONFile = null;
		/// <summary>
		/// Sibling password JSON file; reassigned on each GetPasswordFile call.
		/// </summary>
		private ICreateNewFileResponse pwdJSONFile = null;

		/// <summary>
		/// Set by the engine's root-file callback; while it stays false, MetricsBufferToRoot may
		/// write the metrics into the output stream instead.
		/// </summary>
		private bool _haveRootFile = false;

		public ExporterImpl( OILink.API.IOILinkFactory oilinkFactory, OILink.API.IOILinkConfiguration oilinkConfig ) : base( oilinkFactory, oilinkConfig )
		{
		}

		public ExporterImpl( Exporter Original ) : base( Original )
		{
		}

		/// <summary>
		/// Each AddSourceFile overload sets m_bDirtyFlag so that OpenDocument reopens the next
		/// document on the existing export handle.
		/// </summary>
		public override OptionsCache AddSourceFile( FileInfo file )
		{
			base.AddSourceFile( file );
			m_bDirtyFlag = true;
			return ( this );
		}

		public override OptionsCache AddSourceFile( System.IO.Stream file )
		{
			base.AddSourceFile( file );
			m_bDirtyFlag = true;
			return ( this );
		}

		public override OptionsCache AddSourceFile( Stream file, string Filename )
		{
			base.AddSourceFile( file, Filename );
			m_bDirtyFlag = true;
			return ( this );
		}

		public override OptionsCache AddSourceFile( String filename )
		{
			m_bDirtyFlag = true;
			base.AddSourceFile( filename );
			return ( this );
		}
		// ----------------------------------------------
		#region New SubDocument Function
		private ExporterImpl( ExporterImpl parentdoc, int nSubId, SubDocumentIdentifierTypeValue idType )
		: base( parentdoc, nSubId, idType )
		{

		}

		/// <summary>
		/// Opens the parent document under the fixed timeout with pulse checks ignored, then builds
		/// the child exporter from it; AfterProcess runs even if the open throws.
		/// </summary>
		public Exporter NewSubDocumentExporter( int SubdocId, SubDocumentIdentifierTypeValue idType )
		{
			try
			{

				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT );
				OpenDocument();

				return new ExporterImpl( this, SubdocId, idType );
			}
			finally
			{
				AfterProcess();
			}
		}
		#endregion
		// --------------------------------------------
		Task _ExportTask;
		/// <summary>
		/// While true, CloseOutput closes the handle with EXCloseExportAsync instead of blocking.
		/// </summary>
		bool _RunningAsync = false;

		/// <summary>
		/// The conversion itself still runs synchronously inside Export; only the final close can
		/// be asynchronous. The task returned is whatever CloseOutput last stored, and it stays
		/// null if no open handle was ever closed asynchronously.
		/// </summary>
		public Task ExportAsync()
		{
			//Assert not localexporter
			if (_OILinkConfig.ExpType == OILink.ExporterType.Local)
			{
				throw new System.NotImplementedException("ExportAsync() is not available when using a Local Exporter");
			}

			// The flag makes CloseOutput close the export through EXCloseExportAsync and store the
			// task returned here. It is cleared once Export returns or throws.
			_RunningAsync = true;
			try
			{
				Export();
			}
			finally
			{
				_RunningAsync = false;
			}
			// Returned only after Export has completed, so any error raised before the close
			// surfaces as an exception rather than as a faulted task.
			return _ExportTask;
		}


		public void Export()
		{
			WriteDebugString( " Export()" );
			// Passes false, so the source handle is closed after the output.
			Export( false );
		}

		/// <summary>
		/// Installed as RootFileCreationNotifier by OpenDocument and removed again in RunExport's
		/// finally block.
		/// </summary>
		private void OnRootFileCreate()
		{
			_haveRootFile = true;
		}

		public void Export( bool bLeaveSourceOpen )
		{
			// Clears the per-export state so that a previous export's metrics file or collectors
			// are not reused.
			apmJSONFile = null;
			OILogMessage msg = null;

			_ExportMetrics = null;
			m_GroupExportMetrics = new Dictionary<string, MetricsCollector>();

			WriteDebugString( " Export(bLeaveSourceOpen)" );

			_haveRootFile = false;

			// Single-document path. It converts m_srcInfo once and ignores m_srcInfoList. It
			// neither builds nor writes the metrics JSON; it only increments the process age by 1.
			if( m_doctype != DocTypeValue.ParentDoc )
			{
				try
				{
					RunExport( m_srcInfo );
					CloseOutput();
					if( !bLeaveSourceOpen )
					{
						CloseDocHandle();
					}
				}
				catch( Exception e )
				{
					// Every exception on this path, including an OutsideInException, is logged
					// with the conversion id and wrapped in a new OutsideInException.
					msg = new OILogMessage(m_cumulativeInfo.exporterOpts.ConversionId,e.Message);
					OutsideInGlobals.Logger?.LogError(e, "Exception occurred {@msg}", msg);
					throw new OutsideInException( e );
				}

				IncreaseOILinkAge( 1 );
				msg = new OILogMessage(
					m_cumulativeInfo.exporterOpts.ConversionId,
					"Export Successful");
				OutsideInGlobals.Logger?.LogInformation("Export Successful", msg);
				return;
			}

			// Several sources are allowed only for PDF, PDF/A, PDF/A-2 and HTML5, or for TIFF when
			// TIFFMultiPage is set. For example, three sources going to TIFF with TIFFMultiPage
			// false throw before anything is opened.
			if( m_srcInfoList.Count > 1
				&& m_dstFileId != FileFormat.FI_PDF
				&& m_dstFileId != FileFormat.FI_PDFA
				&& m_dstFileId != FileFormat.FI_PDFA_2
				&& m_dstFileId != FileFormat.FI_HTML5)
			{
				if( m_dstFileId != FileFormat.FI_TIFF || !TIFFMultiPage )
				{
					throw new OutsideInException( "Invalid Output format for multiple export specified" );
				}
			}

			if( m_srcInfoList.Count > 0 )
			{
				// A fresh SourceFileInfo lets each listed file's options be inherited anew. With
				// an empty list, the existing cumulative info is kept.
				m_cumulativeInfo = new SourceFileInfo();
			}

			// Cleared so that the first RunExport takes the branch that opens a new export handle.
			m_bNextFile = false;
			try
			{
				// A remote export with no listed sources uses the current m_srcInfo as its only
				// entry, marking unset source and destination types as TransformationRequest. The
				// entry stays in the list afterwards.
				if( m_srcInfoList.Count == 0 && _OILinkConfig.ExpType == ExporterType.Remote )
				{
					if( m_srcInfo.m_srcFileType == IO_FILETYPE.None )
					{
						m_srcInfo.m_srcFileType = IO_FILETYPE.TransformationRequest;
					}

					if( m_dstFileType == IO_FILETYPE.None )
					{
						m_dstFileType = IO_FILETYPE.TransformationRequest;
					}

					m_srcInfoList.Add( m_srcInfo );
				}

				foreach( SourceFileInfo info in m_srcInfoList )
				{
					// The cumulative info takes on each file's settings before that file runs,
					// because CloseOutput and the logging later read the cumulative options.
					m_cumulativeInfo.InheritSourceFileInfo( info );

					if( m_srcInfoList.Count > 1 )
					{
						// Forces OpenDocument to open each follow-on document; with a single file
						// the flag is left as it is.
						m_bDirtyFlag = true;
					}

					RunExport( info );
					// From here on, OpenDocument reuses m_hExport instead of opening a new export.
					m_bNextFile = true;
				}
			}
			catch( OutsideInException e )
			{
				msg = new OILogMessage(m_cumulativeInfo.exporterOpts.ConversionId,e.Message);
				OutsideInGlobals.Logger?.LogError(e, "Exception occurred {@msg}", msg);
				throw;
			}
			catch( Exception e )
			{
				msg = new OILogMessage(m_cumulativeInfo.exporterOpts.ConversionId,e.Message);
				OutsideInGlobals.Logger?.LogError(e, "Exception occurred {@msg}", msg);
				throw new OutsideInException( e );
			}
			finally
			{
				// Runs after success and after failure alike: it closes the output, finalizes and
				// writes the metrics, closes the source if requested, and logs.
				string metricsData = null;

				try
				{
					try
					{
						CloseOutput();
					}
					finally
					{
						// Each collector that recorded an InputFileId also gets its readable
						// format description as InputFileType.
						foreach (object value in m_GroupExportMetrics.Values)
						{
							MetricsCollector metrics = value as MetricsCollector;

							int inputFileId;
							if (metrics.TryGetMetricValue(MetricKeysData.OIMetricElements.InputFileId, out inputFileId))
							{
								FileFormat format = FileFormat.ForId(inputFileId);
								metrics.SetMetric(MetricKeysData.OIMetricElements.InputFileType, format.GetDescription());
							}
						}

						// Builds the JSON before the handle is closed, then tries to place it at
						// the head of an HTML5 output stream.
						metricsData = GetMetricsString();
						MetricsBufferToRoot(metricsData);
						if( !bLeaveSourceOpen )
						{
							CloseDocHandle();
						}
					}
				}
				catch( OutsideInException e )
				{
					msg = new OILogMessage(m_cumulativeInfo.exporterOpts.ConversionId,e.Message);
					OutsideInGlobals.Logger?.LogError(e, "Exception occurred {@msg}", msg);
					// Errors during cleanup are logged and swallowed unless NativeProcessId is 0.
					// An exception thrown from this finally block replaces any exception already
					// propagating from the export.
					if( m_lnk.NativeProcessId == 0 )
					{
						throw;
					}
				}
				catch( Exception e )
				{
					msg = new OILogMessage(m_cumulativeInfo.exporterOpts.ConversionId,e.Message);
					OutsideInGlobals.Logger?.LogError(e, "Exception occurred {@msg}", msg);
					throw new OutsideInException( e );
				}
				finally
				{
					// Reset so that later OpenDocument calls take the base path again.
					m_bNextFile = false;

					// metricsData is still null if building the metrics failed.
					// CreateOIMetricsFile does nothing when no metrics file is open, and it can
					// write even after MetricsBufferToRoot has written into the stream.
					if (metricsData != null)
					{
						CreateOIMetricsFile(apmJSONFile, metricsData);
					}

					// Logs the last file's metrics, as a warning when its ProcessExitCode is
					// non-zero. If RunExport never created a collector, the whole group dictionary
					// is logged as a warning.
					if (_ExportMetrics != null)
					{
						int exitCode;
						_ExportMetrics.TryGetMetricValue(MetricKeysData.OIMetricElements.ProcessExitCode, out exitCode);
						if (exitCode != 0)
						{
							OutsideInGlobals.Logger?.LogWarning("Metrics {@OIMetrics}", _ExportMetrics.Metrics);
						} else
						{
							OutsideInGlobals.Logger?.LogInformation("Metrics {@OIMetrics}", _ExportMetrics.Metrics);
						}
					} else
					{
						OutsideInGlobals.Logger?.LogWarning("Metrics {@OIMetrics}", m_GroupExportMetrics);
					}
				}
			}

			// The process age grows by the number of files converted, for example by 3 for a
			// three-file merge.
			IncreaseOILinkAge( m_srcInfoList.Count );
			msg = new OILogMessage(
				m_cumulativeInfo.exporterOpts.ConversionId,
				"Export Successful");
			OutsideInGlobals.Logger?.LogInformation("Export Successful", msg);
		}
		
		/// <summary>
		/// Acts only when a metrics file exists, no root file was reported, and the output is HTML5
		/// going to a writable stream. The metrics are then written at offset 0, the stream is
		/// closed, and the stream is reported as the root metrics file. Any failure here is
		/// ignored.
		/// </summary>
		private void MetricsBufferToRoot(string metricsdata)
		{
			// Add the metrics to the start of the root file
			if (apmJSONFile == null)
			{
				return;
			}

			try
			{
				if (!_haveRootFile && m_dstFileId == FileFormat.FI_HTML5 && m_dstFileType == IO_FILETYPE.Stream && m_dstStream != null && m_dstStream.canWrite())
				{
					m_dstStream.writeAt(0, metricsdata);
					m_dstStream.close();

					// Reports the underlying file name only when it is non-empty; otherwise it
					// passes null.
					m_cumulativeInfo?.m_callback?.newFileInfo(m_dstFileId.GetId(), FileFormat.FI_METRICSJSON.GetId(), NewFileAssociation.Root, m_dstStream.getUnderlyingFileName().Length > 0 ? m_dstStream.getUnderlyingFileName() : null, null);
				}
			}
			catch
			{
			}
		}


		/* Creates the Password file*/
		private void CreateOIPasswordFile(FilePasswordData pwdData)
		{
			// GetPasswordFile opens the sink first, and the method returns quietly when no file
			// could be made. The data is serialized with Json.NET, and the sink is closed straight
			// after the write.
			GetPasswordFile();
			if (pwdJSONFile == null)
			{
				return;
			}

			string json = JsonConvert.SerializeObject(pwdData);
			pwdJSONFile.getSink().writeAtCurPosition(json);
			pwdJSONFile.getSink().close();
		}


		/// <summary>
		/// The parameter shadows the field of the same name; a null value means no metrics file was
		/// opened, so nothing is written.
		/// </summary>
		private void CreateOIMetricsFile(ICreateNewFileResponse apmJSONFile, string metricsdata)
		{
			// Create a separate file for metrics
			if (apmJSONFile == null)
			{
				return;
			}

			apmJSONFile.getSink().writeAtCurPosition(metricsdata);
			apmJSONFile.getSink().close();

		}

		/// <summary>
		/// Joins each collector's JSON with ", " inside a metrics array, in dictionary enumeration
		/// order. Two collectors A and B give { "metrics" : [A, B]}, and none give { "metrics" :
		/// []}.
		/// </summary>
		private string GetMetricsString()
		{
			string delimiter = "";

			StringBuilder sb = new StringBuilder("{ \"metrics\" : [");

			foreach (var value in m_GroupExportMetrics.Values)
			{
				MetricsCollector metrics = value;

				string metricsasJson = metrics.GetOIMetricsAsJson();

				sb.Append(delimiter + metricsasJson);
				delimiter = ", ";
			}

			sb.Append("]}");

			return sb.ToString();
		}
		/// <summary>
		/// Used only for local exports with CreatePasswordFile set. It first asks the caller's
		/// callback for a sibling file. Failing that, and only when the destination is a named
		/// file, it derives a name such as out/report.pdf to out/report.password.json. If opening
		/// the sink fails, the field is left null and a warning is logged. On success the new file
		/// is announced through newFileInfo.
		/// </summary>
		private void GetPasswordFile()
		{
			// is this a local export? if so we'll rely on the callbacks for Metrics file creation
			pwdJSONFile = null;
			if (_OILinkConfig.ExpType == ExporterType.Local && m_cumulativeInfo.exporterOpts.CreatePasswordFile)
			{
				if (m_cumulativeInfo.m_callback != null)
				{
					pwdJSONFile = m_cumulativeInfo.m_callback.createNewFile(m_dstFileId.GetId(), FileFormat.FI_PASSWORDJSON.GetId(), NewFileAssociation.Sibling, "");
				}
				// if we're running the old non CCL wrappers, we need to create the file ourselves
				if (pwdJSONFile == null)
				{
					if (m_dstFileType == IO_FILETYPE.Name)
					{
						string filename = Path.Combine(m_dstFile.DirectoryName, Path.GetFileNameWithoutExtension(m_dstFile.FullName) + ".password.json");
						pwdJSONFile = new CreateNewFileResponse(new FileInfo(filename), filename, false);
					}
				}

				if (pwdJSONFile != null)
				{
					try
					{
						pwdJSONFile.getSink().Open();
					}
					catch (Exception)
					{
						OutsideInGlobals.Logger?.LogWarning("Password file could not be created");
						pwdJSONFile = null;
					}
					if (pwdJSONFile != null)
					{
						m_cumulativeInfo?.m_callback?.newFileInfo(m_dstFileId.GetId(), FileFormat.FI_PASSWORDJSON.GetId(), NewFileAssociation.Sibling, pwdJSONFile.getSink()?.getUnderlyingFileName(), pwdJSONFile.getUrl());
					}
				}
			}
		}

		/// <summary>
		/// Unlike GetPasswordFile, this returns early once a file is open. That lets RunExport call
		/// it both before and after the conversion, so a file exists even when the export failed
		/// before the first call. A derived name looks like out/report.metrics.json.
		/// </summary>
		private void GetMetricsFile()
		{
			if (apmJSONFile != null)
			{
				return;
			}

			// is this a local export? if so we'll rely on the callbacks for Metrics file creation
			if (_OILinkConfig.ExpType == ExporterType.Local && m_cumulativeInfo.exporterOpts.CreateMetricFiles)
			{
				if (m_cumulativeInfo.m_callback != null)
				{
					apmJSONFile = m_cumulativeInfo.m_callback.createNewFile(m_dstFileId.GetId(), FileFormat.FI_METRICSJSON.GetId(), NewFileAssociation.Sibling, "");
				}
				// if we're running the old non CCL wrappers, we need to create the file ourselves
				if (apmJSONFile == null)
				{
					if (m_dstFileType == IO_FILETYPE.Name)
					{
						string filename = Path.Combine(m_dstFile.DirectoryName, Path.GetFileNameWithoutExtension(m_dstFile.FullName) + ".metrics.json");
						apmJSONFile = new CreateNewFileResponse(new FileInfo(filename), filename, false);
					}
				}

				if (apmJSONFile != null)
				{
					try
					{
						apmJSONFile.getSink().Open();
					}
					catch (Exception)
					{
						OutsideInGlobals.Logger?.LogWarning("Metrics file could not be created");
						apmJSONFile = null;
					}
					if (apmJSONFile != null)
					{
						m_cumulativeInfo?.m_callback?.newFileInfo(m_dstFileId.GetId(), FileFormat.FI_METRICSJSON.GetId(), NewFileAssociation.Sibling, apmJSONFile.getSink()?.getUnderlyingFileName(), apmJSONFile.getUrl());
					}
				}
			}
        }

		/// <summary>
		/// Converts one source file. It creates that file's metrics collector and registers it in
		/// the group, opens the document, and on the first file opens the export handle plus the
		/// password and metrics files. It runs the conversion unless LimitOutput is set. Engine
		/// exceptions are recorded as exit-code and message metrics before being rethrown as
		/// OutsideIn exceptions, and the finally block records timing and checks the process's
		/// health.
		/// </summary>
		private void RunExport( SourceFileInfo srcInfo )
		{
			WriteDebugString( " RunExport()" );

			m_srcInfo = srcInfo;

			Stopwatch timer = new Stopwatch( );

			_ExportMetrics = new MetricsCollector( );

			// setting the initial set of interesting keys
			// other metrics are provided by the OT layers after the export
			string filename = m_srcInfo.GetFileName( );
			if( filename == null )
			{
				// Unnamed inputs are numbered by how many collectors already exist, so two unnamed
				// streams become Input0 and Input1.
				filename = string.Format( "Input{0}", m_GroupExportMetrics.Count );
			}

			_ExportMetrics
				.SetMetric( MetricKeysData.OIMetricElements.InputFileName, filename )
				.SetMetric( MetricKeysData.OIMetricElements.InputFileSize, m_srcInfo.GetFileSize( ) )
				.SetMetric( MetricKeysData.OIMetricElements.ConversionGUID, m_cumulativeInfo.exporterOpts.ConversionId )
				.SetMetric( MetricKeysData.OIMetricElements.ApplicationName, this.ApplicationName );

			if( m_dstFileId != null )
			{
				// Strips the "No description - " prefix so only the format text remains.
				_ExportMetrics.SetMetric( MetricKeysData.OIMetricElements.OutputFileId,m_dstFileId.GetDescription( ).Replace( "No description - ", "" ) );
			} 

			// A second file with the same name replaces the first file's collector.
			m_GroupExportMetrics[filename] = _ExportMetrics;

			try
			{
				// m_ExportTimeout could be modified by SetExportTimeout after this class was constructed,
				// it cannot be depended upon, use the SourceFileInfo member instead
				BeforeProcess( m_srcInfo.exporterOpts.ExportTimeout, m_srcInfo.exporterOpts.PulseTimeout );

				WriteDebugString( " In Export(bLeaveSourceOpen) - OpenDocument()" );

				timer.Start( );

				OpenDocument();

				// Checked only after the document opens, so an output-less call still opens the
				// source.
				if( m_dstFileType == IO_FILETYPE.None )
				{
					throw new OutsideInException( "Output file not specified" );
				}

				// Output-scope options are applied before every file, not just the first.
				SetOptions( m_hdoc, OptionScopeValue.Output );

				if( m_bNextFile == false )
				{
					m_ExportStatus = null;

					// A missing destination format is rejected only for local exports.
					if( _OILinkConfig.ExpType == ExporterType.Local )
					{
						if( m_dstFileId == null )
						{
							throw new OutsideInException( "No destination file format set" );
						}
					}

					// Destination types other than these three skip the open. m_hExport then keeps
					// its current value, which is null after any CloseOutput, and the check below
					// throws.
					switch( m_dstFileType )
					{
						case IO_FILETYPE.Name:
						case IO_FILETYPE.TransformationRequest:
							m_hExport = m_lnk.EXOpenExport( m_hdoc, m_dstFileId, m_dstFile, m_cumulativeInfo.m_callback );

							break;
						case IO_FILETYPE.Stream:
							m_hExport = m_lnk.EXOpenExport( m_hdoc, m_dstFileId, m_dstStream,m_cumulativeInfo.m_callback, true);

							break;
					}

					if( m_hExport == null )
					{
						throw new OutsideInException( "Error in EXOpen" );
					}

					// The PasswordIndex recorded in this file's metrics selects an entry of
					// Passwords; an absent or out-of-range index produces no password file.
					if( _OILinkConfig.ExpType == ExporterType.Local && m_cumulativeInfo.exporterOpts.CreatePasswordFile)
					{
						int passwordIndex;
						if (_ExportMetrics != null && _ExportMetrics.TryGetMetricValue(MetricKeysData.OIMetricElements.PasswordIndex, out passwordIndex))
						{
							if (passwordIndex >= 0 && passwordIndex < m_cumulativeInfo.exporterOpts.Passwords.Count)
							{
								FilePasswordData pwdData = new FilePasswordData();
								pwdData.password = m_cumulativeInfo.exporterOpts.Passwords[passwordIndex];

								CreateOIPasswordFile(pwdData);
							}
						}
					}

					// The metrics file is opened before SetMetricsFilenameOption so that its URL
					// can be handed to the engine.
					GetMetricsFile();
					SetMetricsFilenameOption();
				}

				if( m_templateio != null )
				{
					m_lnk.DASetOption( m_hExport, 3, m_templateio );
				}

				// With LimitOutput set, no conversion runs, so no status, exit code or message is
				// recorded for this file.
				if( !m_cumulativeInfo.exporterOpts.LimitOutput )
				{
					SetKVPairs();
					ApplyHighlights();

					ExportStatus thisStatus = new ExportStatus( m_lnk.EXRunExport( m_hExport ) );
					// The first file's status is kept as the base, and later files' statuses are
					// merged into it.
					if( m_ExportStatus == null )
					{
						m_ExportStatus = thisStatus;
					}
					else
					{
						m_ExportStatus.AddStatus( thisStatus );
					}

					// processstatus metrics
					thisStatus.UpdateMetrics(_ExportMetrics);

					// and non-processstatus metrics
					_ExportMetrics
							.SetMetric(MetricKeysData.OIMetricElements.ProcessExitCode, OILinkSccErr.OK.getId())
							.SetMetric(MetricKeysData.OIMetricElements.Message, OILinkSccErr.OK.getDescription());
				}
			}
			catch( OILinkTerminatedException e )
			{
				// A terminated process is recorded in the metrics and rethrown unchanged, without
				// marking the process as interrupted.
				_ExportMetrics
					.SetMetric(MetricKeysData.OIMetricElements.ProcessExitCode, OILinkSccErr.OILINKTERMINATEDEXCEPTION.getId())
					.SetMetric(MetricKeysData.OIMetricElements.Message, e.Message);
				throw;
			}
			catch( OILinkTimeOutException e )
			{
				WriteDebugString( " In Export(bLeaveSourceOpen) - ****** OILinkTimeOutException" );

				// Both handles are dropped and the process is marked interrupted, so the finally
				// block resets it. Only the exact type OILinkPulseTimeOutException maps to the
				// pulse-timeout exception.
				m_hExport = null;
				m_hdoc = null;
				m_ProcessInterrupted = true;

				OutsideInException ex = null;
				if( e.GetType( ) == typeof ( OILinkPulseTimeOutException ) )
				{
					ex = new OutsideInPulseTimeOutException( e );
				}
				else
				{
					ex = new OutsideInTimeOutException( e );
				}

				_ExportMetrics
					.SetMetric(MetricKeysData.OIMetricElements.ProcessExitCode, ex.ErrorCode)
					.SetMetric(MetricKeysData.OIMetricElements.Message, ex.ErrorDescription);

				throw ex;
			}
			catch( OILinkErrorCodeException e )
			{
				WriteDebugString( " In Export(bLeaveSourceOpen) - ****** OILinkErrorCode" );

				// Only the export handle is dropped, and m_ProcessInterrupted is left unchanged,
				// so no reset follows from this error alone.
				m_hExport = null;

				HandleOILinkError( e );

				throw new OutsideInException( e );
			}
			catch( OutsideInTestOnlyFeatureException testException )
			{
				// Test-only violations are recorded and marked as interrupted, but rethrown
				// without wrapping.
				_ExportMetrics.SetMetric(MetricKeysData.OIMetricElements.Message, testException.Message);
				m_ProcessInterrupted = true;
				throw;
			}
			catch( Exception e )
			{
				_ExportMetrics.SetMetric(MetricKeysData.OIMetricElements.Message, e.Message);
				WriteDebugString( " In Export(bLeaveSourceOpen) - ****** Exception" );

				m_hExport = null;

				m_ProcessInterrupted = true;

				throw new OutsideInException( e );
			}
			finally
			{
				timer.Stop();

				if (m_lnk != null)
				{
					// The root-file callback is detached so that the engine cannot change
					// _haveRootFile after this file is done.
					m_lnk.RootFileCreationNotifier = null;
				}

				GetMetricsFile();
				m_lnk?.UpdateOILinkMetricsData();

				// Elapsed time is stored in milliseconds and covers the time from just before
				// OpenDocument to this point.
				_ExportMetrics.SetMetric(MetricKeysData.OIMetricElements.ExportConversionTime, timer.Elapsed.TotalMilliseconds);

				AfterProcess( );

				// Bug 825408 - this copy of OILink could be processed for quite some time
				// reset it if the progress indictor indicates it was interrupted
				// anyway we want the amount of time we are waiting to be minimized - because the
				// next conversion cannot proceed until we are finished here
				if( IsOiLinkProcessAlive( ) )
				{
					if( m_ProcessInterrupted )
					{
						try
						{
							ResetOILinkProcess( false );
						}
						catch( Exception )
						{
							// we don't mind if this fails because the CS next time will just try a new one
							// this is here to keep the exporter from terminating with OIT exception
							// when this was really just a result of cleanup
						}
					}
				} else
				{
					// A dead process is dropped from the monitor. If m_hExport is still set, which
					// means no catch above cleared it, this throw replaces any exception already
					// in flight, and it also fires after a run that otherwise succeeded.
					m_ProcessInterrupted = true;
					OILinkMonitor.RemoveProcess(m_lnk);
					if (m_hExport != null)
					{
						throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
					}
				}
			}
		}

		/// <summary>
		/// Applies to HTML5 output only: the engine receives the last path segment of the metrics
		/// file's URL, or an empty string when there is no file or URL.
		/// </summary>
		private void SetMetricsFilenameOption()
		{
			// make sure we send the metrics file name to the engine
			// in case we have rendering issues in the viewer
			// the filename is used to locate the metrics file and this
			// logs it into the metrics
			if (m_dstFileId == FileFormat.FI_HTML5)
			{
				string url = null;
				if (apmJSONFile != null)
				{
					url = apmJSONFile.getUrl();
					if (url != null)
					{
						SetMetricsFilename(m_hdoc, Path.GetFileName(url));
					}
				}

				if (url == null)
				{
					SetMetricsFilename(m_hdoc, "");
				}
			}
		}

		public ExportStatus GetExportStatus()
		{
			// Null before the first file of an export opens, and also when LimitOutput skipped
			// every conversion.
			return m_ExportStatus;
		}

		/// This is an experimental method and could be modified in future versions.
		public Dictionary<string, object> GetExportMetrics(bool ExpandedMetrics = false)
		{
			if( ExpandedMetrics == false )
			{
				// preserves behavior - this returns the last file export metrics
				return _ExportMetrics.Metrics;
			}

			if (m_GroupExportMetrics?.Count > 1)
			{
				// multiple files collected, return each of them as a key-value pair
				Dictionary<string, object> metricsdictionary = new Dictionary<string, object>();

				foreach (string key in m_GroupExportMetrics.Keys)
				{
					metricsdictionary[key] = m_GroupExportMetrics[key].Metrics;
				}
				return metricsdictionary;
			}

			// there is one file in m_GroupExportMetrics so just return it (which is what preserves the old behavior)
			return _ExportMetrics.Metrics;
		}

		/// <summary>
		/// Identifies a format with the identify timeout; the test flags are passed to FIGetFileId
		/// as their integer value. Every failure throws, so the FI_UNKNOWN starting value is
		/// returned only when the engine itself reports that id. A timeout is reported with the
		/// OILINK_EXPORTTIMEOUT error code.
		/// </summary>
		public FileFormat Identify( FileInfo fileInfo, FileIdentificationTestChoices IdentificationTests)
		{
			int iFormatId = FileFormat.FI_UNKNOWN.GetId();

			verifyOILinkRunning( );
			try
			{
				SetCustomOptions();

				// Custom options are set before BeforeProcess, so the identify timeout covers only
				// the identification call.
				BeforeProcess( m_srcInfo.exporterOpts.IdentifyTimeout, m_srcInfo.exporterOpts.PulseTimeout );

				iFormatId = m_lnk.FIGetFileId(fileInfo.FullName, (int)IdentificationTests);
			}
			catch( OILinkTimeOutException e )
			{
				m_ProcessInterrupted = true;

				throw new OutsideInException( e, OILinkSccErr.OILINK_EXPORTTIMEOUT );
			}
			catch( OILinkErrorCodeException e )
			{
				HandleOILinkError( e );

				throw new OutsideInException( e );
			}
			catch( Exception e )
			{
				m_ProcessInterrupted = true;
				throw new OutsideInException( e );
			}
			finally
			{
				AfterProcess();

				// Bug 825408 - this copy of OILink could be processed for quite some time
				// reset it if the progress indictor indicates it was interrupted
				// anyway we want the amount of time we are waiting to be minimized - because the
				// next conversion cannot proceed until we are finished here
				if( IsOiLinkProcessAlive( ) )
				{
					if( m_ProcessInterrupted )
					{
						try
						{
							ResetOILinkProcess( false );
						}
						catch( Exception )
						{
							// we don't mind if this fails because the CS next time will just try a new one
							// this is here to keep the exporter from terminating with OIT exception
							// when this was really just a result of cleanup
						}
					}
				} else
				{
					m_ProcessInterrupted = true;
					OILinkMonitor.RemoveProcess(m_lnk);
					if (m_hExport != null)
					{
						throw new OutsideInException("OI process was killed by the OS due to a fatal exception");
					}
				}
			}

			return ( FileFormat.ForId( iFormatId ) );
		}

		public FileFormat Identify(FileInfo fileInfo, bool PerformExtendedTest)
		{
			// True maps to Extended and false to None, with no CSV test.
			FileIdentificationTestChoices testCase = PerformExtendedTest ? FileIdentificationTestChoices.Extended : FileIdentificationTestChoices.None;
			return Identify(fileInfo, testCase);

		}

		public FileFormat Identify(FileInfo fileInfo)
		{
			// Obsolete method that is used to maintain the existing behavior when exposed via COREWCF.
			FileIdentificationTestChoices testCase = PerformExtendedFI ? FileIdentificationTestChoices.Extended : FileIdentificationTestChoices.None;
			if (PerformCSVIdentfication)
			{
				testCase |= FileIdentificationTestChoices.CSV;
			}
			return Identify( fileInfo, testCase );
		}

		private void SetKVPairs()
		{

			// Checked before the export handle is used, so a dead process fails with a clear
			// message.
			if (!IsOiLinkProcessAlive())
			{
				throw new OutsideInException("Failed to set key/value pair. OILink process is not running.");
			}

			if ( m_srcInfo.exporterOpts.KVPairslist != null)
			{
				// The pairs are sent only when the current source's options hold a dictionary.
				m_lnk.EXAddKeyValuePairs(m_hExport, m_srcInfo.exporterOpts.KVPairslist);
			}
		}

		/// <summary>
		/// For follow-on files it requires a live process and an open export handle, and passes
		/// this file's metrics collector to the engine. When the dirty flag is set, it applies
		/// global options, opens the next document on the existing handle according to the source
		/// type, marks the document as ParentDoc, applies input options and clears the flag. The
		/// first file goes through the base class instead.
		/// </summary>
		protected override int OpenDocument()
			{
				WriteDebugString(" In OpenDocument() in Export");

				try
				{
					if (m_bNextFile)
					{

						if (!IsOiLinkProcessAlive())
						{
							throw new OutsideInException("OILink process has stopped running.");
						}

						if (m_hExport == null)
						{
							throw new OutsideInException("OITExporter must be run on initial source file before setNextSourceFile()");
						}

						m_lnk.SetMetricsDict(_ExportMetrics, GenerateOutputHashMetric);

						if (m_bDirtyFlag)
						{
							SetOptions(null, OptionScopeValue.Global);
							if (m_srcInfo.m_srcFileType == IO_FILETYPE.None)
							{
								throw new OutsideInException("No input document currently specified");
							}
							// 0 is passed when no source format has been set.
							int id = (m_srcFileId == null) ? 0 : m_srcFileId.GetId();

							// Source types other than these three open nothing but are still
							// marked ParentDoc and have the flag cleared.
							switch (m_srcInfo.m_srcFileType)
							{
								case IO_FILETYPE.Stream:
									m_lnk.DAOpenNextDocument(m_hExport, m_srcInfo.m_srcStream, id, InputType.InputStream);
									break;

								case IO_FILETYPE.Name:
									m_lnk.DAOpenNextDocument(m_hExport, m_srcInfo.m_srcFile, id);
									break;
								case IO_FILETYPE.MemMapFile:
									m_lnk.DAOpenNextDocument(m_hExport, m_srcInfo.m_srcMemMapFile, id);
									break;
							}

							m_doctype = DocTypeValue.ParentDoc;
							SetOptions(m_hdoc, OptionScopeValue.Input);
							m_bDirtyFlag = false;
						}
					}
					else
					{
						// call base class implementation
						base.OpenDocument();
					}

					// Installed after every successful open, whichever branch ran.
					m_lnk.RootFileCreationNotifier = OnRootFileCreate;
				}
				catch (OILinkErrorCodeException)
				{
					// Error-code exceptions pass through unwrapped so that RunExport's dedicated
					// handler sees them.
					throw;
				}
				catch (OILinkException e)
				{
					WriteDebugString(" In OpenDocument() in Export - *****OILinkException ");
					throw new OutsideInException(e.Message, e);
				}

				return ( 0 );
			}

		// stop the OILink process and close the output stream
		// this reflects that conversion was completed in the case of exporting which is different from 
		// the deriv case
		private void CloseOutput( )
		{
			try
			{
				BeforeProcess( m_cumulativeInfo.exporterOpts.ExportTimeout, m_cumulativeInfo.exporterOpts.PulseTimeout );

				if( IsOiLinkProcessAlive( ) )
				{
					if( m_hExport != null )
					{
						if (_RunningAsync)
						{
							_ExportTask = m_lnk.EXCloseExportAsync(m_hExport);
						}
						else
                        {
							m_lnk.EXCloseExport(m_hExport);
						}
					}
				}
			}
			catch( Exception e )
			{
				if( m_lnk.NativeProcessId == 0 )
				{
					throw;
				}

				WriteDebugString( " In CloseOutput - ****** Exception "+e.Message );
			}
			finally
			{
				m_lnk?.UpdateOILinkMetricsData();
				AfterProcess( );
				m_hExport = null;

				// Clearing the flag here lets Close and Dispose run afterwards; RunExport's reset
				// decision has already been made before this point.
				m_ProcessInterrupted = false;
			}
		}

		/// <summary>
		/// When asked to close handles, the output is closed before the base class closes the
		/// document handle. m_hExport is nulled either way.
		/// </summary>
		protected override void ResetOILinkProcess( bool bCloseHandles )
		{
		 	WriteDebugString( " In ResetOILinkProcess" );

			if( bCloseHandles == true )
			{
				CloseOutput();
			}
			base.ResetOILinkProcess( bCloseHandles );	// close the document handle
			m_hExport = null;				// not having called CloseDocHandle we release this handle
			
		}

		// ----------------------------------------------
		#region New Archive Node function
		private ExporterImpl( ExporterImpl parentdoc, int dwRecordNum ) : base( parentdoc, dwRecordNum )
		{
		}

		// to create a subdocument exporter from an archive document, call NewArchiveNodeExporter
		public Exporter NewArchiveNodeExporter( int dwRecordNum )
		{
			// Opens the archive document and builds a child exporter for the given record under
			// the fixed timeout; AfterProcess always runs.
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT );
				OpenDocument();
				return new ExporterImpl( this, dwRecordNum );
			}
			finally
			{
				AfterProcess();
			}
		}
		#endregion
		// ----------------------------------------------
		#region New Archive Node Function

		private ExporterImpl( ExporterImpl parentdoc, uint flags, uint params1, uint params2 ) : base( parentdoc, flags, params1, params2 )
		{
		}

		// to create a subdocument exporter from an archive document, call NewArchiveNodeExporter
		public Exporter NewArchiveNodeExporter( uint flags, uint params1, uint params2 )
		{
			// This overload requires the document to have been opened for non-sequential access
			// and throws before touching the engine otherwise.
			if( m_cumulativeInfo.m_bOpenForNonSequentialAccess == false )
			{
				throw new OutsideInException( "Error : Opening for Nonsequential access is not set" );
			}
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT );
				OpenDocument();
				return new ExporterImpl( this, flags, params1, params2 );
			}
			finally
			{
				AfterProcess();
			}
		}
		#endregion
		// --------------------------------------------
		#region New SubObjects Function

		private ExporterImpl( ExporterImpl parentdoc
							, SubObjectTypeValue objType
							, uint data1
							, uint data2
							, uint data3
							, uint data4 )
		: base( parentdoc, objType, data1, data2, data3, data4 )
		{
		}

		// to create a subobject exporter, call NewSubObjectExporter
		// thereafter the object type methods should be called
		public Exporter NewSubObjectExporter( SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4 )
		{
			// Opens the document under the fixed timeout and builds a sub-object exporter from the
			// four data values.
			try
			{
				BeforeProcess( FIXED_TIMEOUT, IGNORE_PULSETIMEOUT );
				OpenDocument();
				return new ExporterImpl( this, objType, data1, data2, data3, data4 );
			}
			finally
			{
				AfterProcess();
			}
		}
		#endregion
		// ------------------------------------------------------

		public void AddKeyValuePairs(Dictionary<string, string> stringkvPairs )
		{
			// Merges into the current source's pairs, with the new values winning on duplicate
			// keys, and gives the cumulative options their own copy. For example, {a:1} plus
			// {a:2,b:3} gives {a:2,b:3}. A null argument clears both.
			if (stringkvPairs != null)
			{
				if (m_srcInfo.exporterOpts.KVPairslist == null)
				{
					m_srcInfo.exporterOpts.KVPairslist = new Dictionary<string, string>(stringkvPairs);
				} else
				{
					foreach (string name in stringkvPairs.Keys)
					{
						m_srcInfo.exporterOpts.KVPairslist[name] = stringkvPairs[name];
					}
				}
				m_cumulativeInfo.exporterOpts.KVPairslist = new Dictionary<string, string>(m_srcInfo.exporterOpts.KVPairslist);
			}
			else
			{
				m_cumulativeInfo.exporterOpts.KVPairslist = m_srcInfo.exporterOpts.KVPairslist = null;
			}

		}
		
		public override void Close( )
		{
			// After an interruption, Close does nothing at all, including the base close.
			if( m_ProcessInterrupted == false )
			{
				Close_Internal();
				base.Close();
			}
		}

		public override void Close_Internal( )
		{
			WriteDebugString( " In Close_Internal()" );

			// Repeats the interruption check because it can be called directly, not just through
			// Close.
			if( m_ProcessInterrupted == false )
			{
				CloseOutput();
			}
		}

		// For COREWCF 
		public void Dispose( )
		{
			WriteDebugString( " In Dispose() exporter" );

			// Delegates to Close only when the process was not interrupted.
			if( m_ProcessInterrupted == false )
			{
				Close();
			}
		}

		// renders the stamp image(s)
		private void ApplyHighlights()
		{
			if (m_srcInfo.m_stampimages != null)
			{
				m_lnk.SetHiliteStampImages(m_hdoc, m_srcInfo.m_stampimages);
			}

			m_lnk.SetHilites(m_hExport, m_srcInfo.m_highlights);

			// Apply any hilites in the JSON format
			if(m_srcInfo.m_HilitesJsonDataList != null)
            {
				foreach(string sHilitesJsonData in m_srcInfo.m_HilitesJsonDataList)
                {
					m_lnk.EXApplyHilites(m_hExport, sHilitesJsonData);
                }
            }

			if(m_srcInfo.m_Redactions != null)
            {
				foreach(RedactAnnotation oRedaction in m_srcInfo.m_Redactions)
                {
					m_lnk.EXRedactText(m_hExport, (uint)oRedaction.StartCharCount, (uint)oRedaction.EndCharCount, oRedaction.Label);
                }
            }


		}

		public OptionsCache SetExportTimeout( int millisecondsTimeout )
		{
			// Values below MIN_PROCESS_TIMEOUT are ignored with a warning. A valid value updates
			// both the current source, which RunExport uses, and the cumulative options, which
			// CloseOutput uses.
			if( millisecondsTimeout >= SourceFileInfo.MIN_PROCESS_TIMEOUT )
			{
				m_cumulativeInfo.exporterOpts.ExportTimeout = m_srcInfo.exporterOpts.ExportTimeout = millisecondsTimeout;
			}
			else
			{
				OutsideInGlobals.Logger?.LogWarning("Export timeout not set - requested value {@millisecondsTimeout} below {@MIN_PROCESS_TIMEOUT}",
					millisecondsTimeout, SourceFileInfo.MIN_PROCESS_TIMEOUT);
			}
			return ( this );
		}

		public int GetExportTimeout( )
		{
			return ( m_srcInfo.exporterOpts.ExportTimeout );

		}
		public OptionsCache SetIdentifyTimeout( int millisecondsTimeout )
		{
			// FIXED_TIMEOUT is the lower bound here; smaller values are logged and ignored.
			if( millisecondsTimeout >= FIXED_TIMEOUT )
			{
				m_cumulativeInfo.exporterOpts.IdentifyTimeout = m_srcInfo.exporterOpts.IdentifyTimeout = millisecondsTimeout;
			}
			else
			{
				OutsideInGlobals.Logger?.LogWarning("Identify timeout not set - requested value {@millisecondsTimeout} below {@MIN_PULSE_TIMEOUT}",
					millisecondsTimeout, FIXED_TIMEOUT);
			}
			return ( this );
		}

		public int GetIdentifyTimeout( )
		{
			return ( m_srcInfo.exporterOpts.IdentifyTimeout );
		}

		public OptionsCache SetPulseTimeout( int millisecondsTimeout )
		{
			// 0 is accepted as well as any value of at least MIN_PULSE_TIMEOUT; values in between
			// are ignored with a warning.
			if( millisecondsTimeout == 0 || millisecondsTimeout >= SourceFileInfo.MIN_PULSE_TIMEOUT )
			{
				m_cumulativeInfo.exporterOpts.PulseTimeout = m_srcInfo.exporterOpts.PulseTimeout = millisecondsTimeout;
			}
			else
			{
				OutsideInGlobals.Logger?.LogWarning("Pulse timeout not set - requested value {@millisecondsTimeout} below {@MIN_PULSE_TIMEOUT}",
					millisecondsTimeout, SourceFileInfo.MIN_PULSE_TIMEOUT);
			}
			return ( this );
		}

		public int GetPulseTimeout( )
		{
			return ( m_srcInfo.exporterOpts.PulseTimeout );
		}

		/// <summary>
		/// Uses the base class's document open, skipping the follow-on-file logic, and applies
		/// output options before counting. Any failure is wrapped in an OutsideInException. A
		/// successful count adds 1 to the process usage age.
		/// </summary>
		public int GetPageCount( FileFormat Format )
		{
			long nPages = 0;

			try
			{
				BeforeProcess( m_cumulativeInfo.exporterOpts.ExportTimeout, m_cumulativeInfo.exporterOpts.PulseTimeout );
				base.OpenDocument();

				SetOptions( m_hdoc, OptionScopeValue.Output );

				nPages = m_lnk.EXCountPages( m_hdoc, Format.GetId() );
			}
			catch( Exception e )
			{
				throw new OutsideInException( "Failed to obtain the page count.", e );
			}
			finally
			{
				AfterProcess();
			}

			m_OILinkUsageAge++;

			// The long page count is cast to int.
			return ( (int)nPages );
		}

		public void SetPageInformationRequired( PageInformationValues InfoRequirements )
		{
			// The requirement is only stored here.
			_EndPageInfoRequirements = InfoRequirements;
		}

		public int TestingMaxOILinkAge
		{
			get
			{
				return GetTestingMaxOILinkAge();
			}
			set
			{
				SetTestingMaxOILinkAge( value );
			}
		}

		/// <summary>
		/// Allowed only when ApplicationName starts with "OITesting."; otherwise it throws the
		/// test-only exception. The age is set on both the current and the cumulative options.
		/// </summary>
		public OptionsCache SetTestingMaxOILinkAge( int maxOILinkAge )
		{
			// Whitelisted to prevent any possibility of misuse in a production environment
			if (!ApplicationName.StartsWith("OITesting."))
			{
				throw new OutsideInTestOnlyFeatureException("TestingMaxOILinkAge");
			}

			m_srcInfo.exporterOpts.MaxOILinkAge = m_cumulativeInfo.exporterOpts.MaxOILinkAge = maxOILinkAge;
			return this;
		}

		public int GetTestingMaxOILinkAge()
		{
			return m_srcInfo.exporterOpts.MaxOILinkAge;
		}
	}
}
