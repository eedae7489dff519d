namespace IXVARO.Dps.Mail.Outlook
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using System.Xml.Serialization;
	using VELMELIA.Logging;
	using FileIdentification;
	using Mime;
	using PstMsgProcessor;
	using PstMsgProcessor.Output;
	using PstMsgProcessor.Util;

	/// <summary>
	/// Extracts messages from PST files using the Custom engine.
	/// </summary>
	public class CustomEnginePstExpander : PstExpander
	{
		/// <summary>
		/// This is the size of the chunks that will be passed around when file sizes are larger than 2147483648 bytes.
		/// </summary>
		private const long BufferChunkSize = 268435456;

		private CustomEnginePstItemExpander _pstItemExpander;

		private CustomPstReaderEngine reader;
		
		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="parentLister"></param>
		public CustomEnginePstExpander(ExpanderBase parentLister) : base(parentLister)
		{
			Log.Debug($"{nameof(CustomEnginePstExpander)} - Hit the constructor.");
		}

		/// <summary>
		/// Public constructor.
		/// </summary>
		public CustomEnginePstExpander() : base(null)
		{
			Log.Debug($"{nameof(CustomEnginePstExpander)} - Hit the constructor.");
		}
		
		#region Files
		/// <summary>
		/// Expands the messages of the pst, either by inventorying them or by processing them immediately.
		/// </summary>
		/// <param name="parentDoc">The parent DpsDocument.</param>
		/// <param name="parentBuffer">NO LONGER USED</param>
		public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
		{
			// The expand flag is set before opening, so a store that fails to open still shows the
			// expand step as applied.
			parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
			_pstItemExpander = new CustomEnginePstItemExpander(this);
			try
			{
				OpenPst(parentDoc);
			}
			catch(MailStoreTimeoutException ex)
			{
				Log.Warning("Timeout opening pst " + parentDoc.FileTitle + ": " + ex);
				// Timeouts are rethrown so the caller decides on retry; any other open failure is
				// recorded on the document and ends expansion quietly.
				throw;
			}
			catch (Exception ex)
			{
				Log.Warning("Error opening pst " + parentDoc.FileTitle + ": " + ex);
                parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookStore, SubProcessFlags.Expand, ex.Message, ex));
				return;
			}
			var messageCount = reader.GetMessageCount();
			// Only a top-level store tracks count progress; resumed runs count the StartAtOffset
			// messages as already done.
			if (parentDoc.Depth == 0)
			{
				parentDoc.ContainerProgress = new ContainerProgress.ContainerCountProgress(parentDoc.Size, messageCount);
				((ContainerProgress.ContainerCountProgress) parentDoc.ContainerProgress).NumDocsCompletedPreviously = StartAtOffset;
			}
			// Large stores are inventoried: each message's data is serialized to XML and stored
			// per entry so ExpandSingle can fetch it later.
			if (ShouldInventoryContainer(parentDoc.Size, MaxBuffer, messageCount, MinContainerInventoryEntries))
			{
				Log.Info("Retrieving message data.");
				var messageData = reader.GetMessageDataList();
				// Inventory entry numbers start at 1.
				var count = 1;
				var serializer = new XmlSerializer(typeof(MessageData));
				foreach (var rec in messageData)
				{
					using (var textWriter = new StringWriter())
					{
						serializer.Serialize(textWriter, rec);
						DpsEmailFromContainerInventoryEntry(parentDoc,  rec.MessageId, textWriter.ToString(), count);
					}
					count++;
				}
			}
			// The container size is too small to efficiently inventory the contents of the container so we completely extract the contents immediately
			else
			{
				ExpandPst(parentDoc);
			}
		}

		/// <summary>
		/// Retrieves a file that was inside the expanded container.
		/// </summary>
		/// <param name="parentDoc">The parent container. This would be the DpsEmail in which the attachment exists in the case of Exchange BLOBs, the DpsDocument that represents the PST or OST file in the case of closed containers, or the DpsUserMailbox in the case of a live Exchange Store.</param>
		/// <param name="parentBuffer"></param>
		/// <param name="targetUri">The UriPoint that represents the directions on how to get to the file.</param>
		/// <returns>The DpsDocument that represents the file requested.</returns>
		public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
		{
			DpsEmail targetDoc = null;
			_pstItemExpander = new CustomEnginePstItemExpander(this);

			try
			{
				// we get here by way of BillUtils expanding the UriPoint. This is the method that allows an inside-out approach to a nested
				// PST within a pst.
				if (reader == null)
				{
					OpenPst(parentDoc);
				}
				MessageData messageData;
				using (var strReader = new StringReader(targetUri.AdditionalData))
				{
					var serializer = new XmlSerializer(typeof(MessageData));
					// AdditionalData holds the XML written for this message during inventory in
					// ExpandAll.
					messageData = (MessageData) serializer.Deserialize(strReader);
				}
				
				var targetMsg = reader.RetrieveMessageByMessageData(messageData);
				targetDoc = CreateAndProcessMessage(parentDoc, targetMsg, reader.PstDisplayName, true);
			}
			catch (MailStoreTimeoutException ex)
			{
				Log.Warning("Timeout opening pst " + parentDoc.FileTitle + ": " + ex);
				throw;
			}
			catch (Exception ex)
			{
				// Any exception at this point is severe enough to halt processing the pst
				Log.Warning("Error calling ReadPst() on pst: " + parentDoc.FileTitle + ": " + ex);
                parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookStore, SubProcessFlags.Expand, ex.Message, ex));
			}
			return targetDoc;
		}

		/// <summary>
		/// This method is called by BillUtils after expanding a UriPoint, and when the last element in UriPoints is reached, this method is called with that UriPoint.
		/// </summary>
		/// <param name="parentFilePath">The path to the file that the UriPoint is trying to reach.</param>
		/// <param name="parentBuffer">The topmost buffer that contains the file.</param>
		/// <param name="navigator">This NavigatorInstructions that guides the extraction process.</param>
		public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
		{
			if (Cancelled)
				return;
			// This reader opens from the file path and is disposed here, separate from the reader
			// field.
			using (var reader = CustomPstReaderEngine.CreateReader(parentFilePath))
			{
				var targetMsg = reader.RetrieveMessageByEntryId(navigator.CurrentPoint.Locator);
				if (navigator.IsEndPoint)
				{
					// this is the final destination of the navigator. It is extracting the last Point to an outputfile
					// in the end stage of this process
					var writer = CustomMsgWriterEngine.CreateWriter(targetMsg); writer.WriteMsg(); File.WriteAllBytes(navigator.OutputFile, writer.MessageBytes);
					return;
				}
				
				// The index moves to the next point before a nested item expander continues the
				// navigation inside the message.
				navigator.CurrentPointIndex++;
				var lister = new CustomEnginePstItemExpander(this);
				lister.ExtractFile(targetMsg, navigator);
			}
		}
		#endregion

		#region ListingMethods
		/// <summary>
		/// This method creates a DBE for a message and adds all necessary data. It then processes the message.
		/// </summary>
		/// <param name="parentDoc"></param>
		/// <param name="email"></param>
		/// <param name="displayName"></param>
		/// <param name="fromExpandSingle"></param>
		/// <returns></returns>
		private DpsEmail CreateAndProcessMessage(DpsDocument parentDoc, Email email, string displayName, bool fromExpandSingle)
		{
			// CurrentOffset grows for every message, skipped or not, so offsets stay stable across
			// resumed runs; messages before StartAtOffset only raise a pulse.
			if (++CurrentOffset < StartAtOffset)
			{
				OnPulse(null);
				return null;
			}
			
			var msgPath = PstUtil.FormatItemPath(string.Join(@"\", displayName, email.Folder.FullPath));

			// A null message class is compared as an empty string against the filter.
			if (PstExpanderOptions.PstMessageClassFilter.Contains(email.MessageClass ?? string.Empty))
			{
				return null;
			}
			
			DpsEmail targetDoc = null;
			var scMsgClass = email.MessageClass;
			// Messages with an empty class are logged and skipped, yet still count towards
			// progress below.
			if(string.IsNullOrEmpty(scMsgClass) || PstExpanderOptions.PstMessageClassFilter.Contains(scMsgClass))
			{
				Log.Info($"PST item skipped due to message class. Class:[{scMsgClass}], Location:[{parentDoc.CompositeName}], ItemId:[{email.InternetMessageId}]");
			}
			else
			{
				targetDoc = parentDoc.NewEmailFromStore(MailUtil.FileTitleFromSubject(email.Subject, "msg"), msgPath, CurrentOffset, email.EntryId, email.Size);
				targetDoc.IsReanalyzedDoc = fromExpandSingle;
				DocumentExpanded(targetDoc);
				ProcessMessage(targetDoc, email);
			}

			// Progress is updated even when the message was skipped, so the completed count
			// matches CurrentOffset.
			if (parentDoc.ContainerProgress != null)
			{
				((ContainerProgress.ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted = CurrentOffset;
			}

			return targetDoc;
		}

		/// <summary>
		/// Expands the messages in the pst.
		/// </summary>
		/// <param name="parentDoc">The parent DpsDocument that represents the pst.</param>
		private void ExpandPst(DpsDocument parentDoc)
		{
			try
			{
				Log.Info("Beginning processing of file.");
				// The whole store is read under the timeout before any message is processed.
				ReadPst();
				Log.Info("File processing completed successfully. Beginning processing of individual messages.");
				foreach (var msg in reader.Messages)
				{
					CreateAndProcessMessage(parentDoc, msg, reader.PstDisplayName, false);
				}
			}
			catch (MailStoreTimeoutException ex)
			{
				Log.Warning("Timeout opening pst " + parentDoc.FileTitle + ": " + ex);
				throw;
			}
			catch (Exception ex)
			{
				// Any exception at this point is severe enough to halt processing the pst
				Log.Warning("Error calling ReadPst() on pst: " + parentDoc.FileTitle + ": " + ex);
                parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookStore, SubProcessFlags.Expand, ex.Message, ex));
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Opens the pst.
		/// </summary>
		/// <param name="parentDoc"></param>
		private void OpenPst(DpsDocument parentDoc)
		{
			var buildReader = new Task<CustomPstReaderEngine>(() => CustomPstReaderEngine.CreateReader(new PstMsgProcessor.Buffer(parentDoc.WorkingFile, BufferChunkSize)));
			var sw = Stopwatch.StartNew();
			var divisible = 100;
			// Files over 2147483648 bytes wait 1000 ms between pulses instead of 100 ms, so fewer
			// pulses are raised while the open runs.
			if (parentDoc.Size > 2147483648L) divisible *= 10;
			buildReader.Start();
			// Each wait that ends without completion raises a pulse and checks the timeout; the
			// task itself is not cancelled and may keep running after the throw.
			while (!buildReader.Wait(divisible))
			{
				OnPulse(null);
				if (sw.Elapsed.TotalSeconds > PstExpanderOptions.PstOpenTimeout)
				{
                    throw new MailStoreTimeoutException($"The pst failed to open in the specified amount of time ({PstExpanderOptions.PstOpenTimeout:N0} seconds)");
				}
			}
			
			if (buildReader.IsFaulted)
			{
				// Flattening unwraps nested AggregateExceptions so the caller's catch logs one
				// exception list rather than layers of wrappers.
				throw buildReader.Exception.Flatten();
			}
			reader = buildReader.Result;
			// With no reader the store fields stay unset; ExpandAll would then fail on the message
			// count.
			if (reader == null) return;
			IsAnsi = reader.FileType == PstMsgProcessor.FileType.Ansi;
			parentDoc.Title = reader.PstDisplayName;
			var checkSum = reader.PasswordCheckSum;
			// A nonzero checksum marks a password-protected store; the checksum is recorded as the
			// password and noted in the encryption notes.
			if (checkSum > 0)
			{
				parentDoc.IsDecrypted = true;
                parentDoc.Password = "CheckSum:" + checkSum;
				                parentDoc.EncryptionNotes += Environment.NewLine + "[Checksum: " + checkSum + "]";
			}
		}

		/// <summary>
		/// Reads the contents of the pst.
		/// </summary>
		private void ReadPst()
		{
			var readTask = new System.Threading.Tasks.Task(reader.ReadPst);
			var sw = Stopwatch.StartNew();
			var divisible = 100;
			if (reader.Size > 2147483648L) divisible *= 10;
			readTask.Start();
			while (!readTask.Wait(divisible))
			{
				OnPulse(null);
				if (sw.Elapsed.TotalSeconds > PstExpanderOptions.PstOpenTimeout)
				{
                    throw new MailStoreTimeoutException($"The pst failed to process in the specified amount of time ({PstExpanderOptions.PstOpenTimeout:N0} seconds)");
				}
			}

			if (readTask.IsFaulted)
			{
				throw readTask.Exception.Flatten();
			}
		}

		/// <summary>
		/// Processes a message.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="email"></param>
		private void ProcessMessage(DpsEmail target, Email email)
		{
			target.IsParentStoreAnsi = IsAnsi;
			CustomEnginePstUtil.SubProcessMessage(target, this, email);

			if (ExpandEmailAttachments && email.Attachments.Count > 0)
			{
				// Attachment offsets restart at 0 for each message, so numbering is per message.
				_pstItemExpander.CurrentOffset = 0;
				_pstItemExpander.ListContents(target, email);
			}
		}
		#endregion
	}
}
