namespace IXVARO.Dps.Mail.Outlook
{
	using System.IO;
	using Dps.Compound;
	using Dps.FormatHelpers;
	using VELMELIA.GenUtils.Extensions;
	using VELMELIA.GenUtils.Util;
	using Mime;
	using PstMsgProcessor;
	using Output = PstMsgProcessor.Output;

	public class CustomEnginePstItemExpander : PstItemExpander
	{
		#region Constructors

		/// <summary>
		/// Expands the attachments of one message, including embedded messages, and follows
		/// navigators into them.
		/// </summary>
		public CustomEnginePstItemExpander() : base(null) {}

		public CustomEnginePstItemExpander(ExpanderBase parentLister) : base(parentLister) { }

		/// <summary>
		/// Saves a given attachment.
		/// </summary>
		public static void SaveAttachment(Output.EmailAttachment attachment, string fileName, int attachNum)
		{
			// Embedded messages are not written to the file here.
			var attachmentMessage = CustomEnginePstUtil.GetEmbeddedMessage(attachment);
			if (attachmentMessage != null)
			{
				using (new MemoryStream())
				{}
			}
			else
			{
				if (attachment.AttachmentMethod == AttachmentMethod.ByValue)
				{
					// By-value attachments hold their bytes directly.
					File.WriteAllBytes(fileName, attachment.Attachment);
				}
				else if (attachment.AttachmentMethod == AttachmentMethod.OleStorage)
				{
					using (var output = File.OpenWrite(fileName))
					{
						OleAttachmentUtil.ExtractOleAttachment(null, attachment.OleAttachment, output);
					}
				}
				else if ((CustomEnginePstUtil.GetAttachmentName(attachment) ?? "").Equals("OleData.mso", System.StringComparison.OrdinalIgnoreCase))
				{
					using (var stream = new MemoryStream(attachment.OleAttachment))
					{
						if (OleDataMso.TryConvert(stream, out var mso))
						{
							File.WriteAllBytes(fileName, mso.Data);
						}
					}
				}
				else
				{
					if (attachment.OleAttachment == null)
					{
						throw new FileNotFoundException("The data for the attachment is missing in the message.");
					}
					File.WriteAllBytes(fileName, attachment.OleAttachment);
				}
			}
		}

		#endregion

		#region Lister Methods
		public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
		{
            throw new System.NotSupportedException("PstItem only accepts type " + typeof(IXVARO.PstMsgProcessor.Output.Email));
		}

		/// <summary>
		/// This method is called by BillUtils after expanding a UriPoint, and when the last element in UriPoints is reached, this method is called with that UriPoint.
		/// </summary>
		/// <param name="parentFilePath">The path to the file that the UriPoint is trying to reach.</param>
		/// <param name="parentBuffer">The topmost buffer that contains the file.</param>
		/// <param name="navigator">This NavigatorInstructions that guides the extraction process.</param>
        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            // A buffer from the parent expander takes priority over the file path.
            var parentMessage = parentBuffer != null
                ? IXVARO.PstMsgProcessor.CustomMsgReaderEngine.FromBuffer(parentBuffer)
                : IXVARO.PstMsgProcessor.CustomMsgReaderEngine.FromFile(parentFilePath);

            ExtractFile(parentMessage, navigator, true);
        }
		
		/// <summary>
		/// Retrieves the contents of the mail store parent and lists them in the DpsEmail parent.
		/// </summary>
		/// <param name="parentDoc">The parent document. This will always be type DpsEmail when part of a mail store.</param>
		/// <param name="email"></param>
		public void ListContents(DpsEmail parentDoc, Output.Email email)
		{
			try
			{
				parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
				ExpandMessage(parentDoc, email);
			}
			catch (System.Exception ex)
			{
				// Listing failures are recorded on the message instead of being thrown, so one bad
				// attachment list does not stop the store.
				parentDoc.Exceptions.Add(new ListingException(Expanders.PstItemExpander, ex.Message, ex));
			}
		}
		
		/// <summary>
		/// Retrieves a file that was inside the expanded container.
		/// </summary>
		/// <param name="parentMessage"></param>
		/// <param name="navigator">The UriPoint that represents the directions on how to get to the file.</param>
		/// <param name="checkSecurity">Run the security logic for smime</param>
		internal void ExtractFile(Output.Email parentMessage, UriNavigator navigator, bool checkSecurity = true)
		{
			if (Cancelled) return;
			
			if (checkSecurity)
			{
				// S/MIME messages are preprocessed before attachments are indexed, since their
				// attachment list depends on decryption or signature unwrapping.
				var securityType = PstUtil.GetSecurityType(parentMessage);
				if (securityType == MessageSecurityTypes.SMIME_Encrypted || securityType == MessageSecurityTypes.SMIME_Signed)
				{
					ISoftMime.PreprocessSmime(securityType, parentMessage, false);
				}
			}
			
			// Locators are 1-based attachment numbers; the attachment list is 0-based, so locator
			// 1 selects Attachments[0].
			var attachNum = System.Convert.ToInt32(navigator.CurrentPoint.Locator) - 1;
			var targetAtt = parentMessage.Attachments[attachNum];
			

			if (navigator.IsEndPoint)
			{
				// this is the final destination of the navigator. It is extracting the last Point to an outputfile
				// in the end stage of this process
				SaveAttachment(targetAtt, navigator.OutputFile, attachNum);
				return;
			}
			
			// The index advances before the embedded message or sub-expander resolves the next
			// point.
			navigator.CurrentPointIndex++;
			//Handle embedded messages that don't have a method of ByValue
			var innerMsg = CustomEnginePstUtil.GetEmbeddedMessage(targetAtt);
			// An embedded message is followed directly by a nested item expander, whatever its
			// attachment method.
			if (innerMsg != null)
			{
				var lister = new CustomEnginePstItemExpander(this);
				lister.ExtractFile(innerMsg, navigator, true);
				return;
			}
			
			var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);
			if (subExpander.ExpanderType == Expanders.PstItemExpander)
			{
				(subExpander as CustomEnginePstItemExpander).ExtractFile(IXVARO.PstMsgProcessor.CustomMsgReaderEngine.FromBuffer(CustomEnginePstUtil.DeflateAttachment(targetAtt)), navigator, true);
			}
            else if (subExpander.SupportsBufferedInput)
            {
                // Buffered expanders receive the inflated attachment bytes, avoiding a temp file.
                subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, CustomEnginePstUtil.DeflateAttachment(targetAtt), navigator);
            }
			else
			{
				// Otherwise the attachment is written to a uniquely named temp file, recorded on
				// the point, and expanded from disk.
				var tempFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
				SaveAttachment(targetAtt, tempFile, attachNum);
				navigator.CurrentPoint.TempFile = tempFile;
				subExpander.ExtractFile(tempFile, null, navigator);
			}

			GCHelper.DisposeIfDisposable(subExpander);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Expands a message.
		/// </summary>
		/// <param name="parentDoc">The parent DpsEmail that represents the message.</param>
		private void ExpandMessage(DpsEmail parentDoc, Output.Email email)
		{
			// Image sources in the HTML body are passed to the validity check for each attachment.
			var imagesFromHtml = MailUtil.LoadImageSourcesFromHtml(email.HtmlContent);
			foreach (var attachment in email.Attachments)
			{
				if (Cancelled)
				{
					return;
				}

				// The offset grows for every attachment, including ones rejected below, so
				// numbering follows the attachment's position in the message.
				CurrentOffset++;
				if (CustomEnginePstUtil.IsValidFileAttachment(email, this, attachment, imagesFromHtml))
				{
					if (CustomEnginePstUtil.IsEmbeddedMessage(attachment))
					{
						var targetDoc = parentDoc.NewEmbeddedMessageAttachment(MailUtil.FileTitleFromSubject(attachment.EmbeddedMessage.Subject, "msg"), CurrentOffset, attachment.EmbeddedMessage.Size, attachment.EmbeddedMessage.EntryId);
						targetDoc.AppliedProcesses |= SubProcessFlags.Expand;
						DocumentExpanded(targetDoc);
						CustomEnginePstUtil.SubProcessMessage(targetDoc, this, attachment.EmbeddedMessage);
						// Nested messages with attachments get their own expander, which recurses
						// through ListContents.
						if (attachment.EmbeddedMessage.Attachments.Count > 0)
						{
							var lister = CreateSubExpander(targetDoc, null);
							((CustomEnginePstItemExpander) lister).ListContents(targetDoc, attachment.EmbeddedMessage);
							GCHelper.DisposeIfDisposable(lister);
						}
					}
					else
					{
						var targetDoc = parentDoc.NewFileAttachment(CurrentOffset, CustomEnginePstUtil.GetAttachmentName(attachment), attachment.Size);
						DocumentExpanded(targetDoc);
						// Attachment bytes are inflated only when listing subprocesses are
						// enabled; otherwise only the listed size remains.
						if (ListingSubProcesses != 0)
						{
							byte[] buffer;
							CustomEnginePstUtil.TryDeflateAttachment(targetDoc, attachment, out buffer);
							
							// When inflation yields no bytes, the listed size is kept and the
							// attachment is not processed.
							var good = !buffer.IsNullOrEmpty();
							if (good)
							{
								targetDoc.Size = buffer.LongLength;
							}
							if (good)
							{
								ProcessFileAttachment(parentDoc, targetDoc, buffer);
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
