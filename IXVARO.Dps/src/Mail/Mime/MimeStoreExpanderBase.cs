/*
 * Expands a DBX or mbox mail store into child e-mail documents, and can re-extract one stored
 * message from its "offset,length" locator. ExpandAll does one of three things. When the parent
 * carries a serialized chunk in AdditionalData, it expands just that chunk. When the store is
 * large enough, it splits the store into chunks, one per agent, and queues them. Otherwise it
 * parses and expands the whole store. Each message passes through ExpandMimeStoreItem, which
 * extracts its bytes, creates the child e-mail and hands the parsed message to MimeFileExpander.
 * CurrentOffset is shared by these loops; it is compared with StartAtOffset to resume and is
 * written to the container's progress.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Dps.ContainerProgress;
using IXVARO.FileIdentification;
using IxvaroMimeStoreExpander;
using Independentsoft.Msg;

namespace IXVARO.Dps.Mail.Mime
{
    public class MimeStoreExpanderBase : ExtractableNativesExpanderBase
    {
        /// <summary>
        /// The store type chosen here drives ExpanderType, AssociatedCategory and every factory
        /// call below. Only DbxExpander counts as DBX; any other type reports as mbox.
        /// </summary>
        protected MimeStoreExpanderBase( IxvaroMimeStoreExpander.IxvaroMimeStoreExpanderType type )
        {
            MimeExpanderType = type;
            SupportsStartAtOffset = true;
        }

        #region [Properties]

        public override Expanders ExpanderType
        {
            get
            {
                return MimeExpanderType
                    != IxvaroMimeStoreExpander.IxvaroMimeStoreExpanderType.DbxExpander
                        ? Expanders.MboxExpander
                        : Expanders.DbxExpander;
            }
        }


        protected FileCategory AssociatedCategory
        {
            get
            {
                return MimeExpanderType
                    != IxvaroMimeStoreExpander.IxvaroMimeStoreExpanderType.DbxExpander
                        ? FileCategory.Mbox
                        : FileCategory.Dbx;
            }
        }


        protected IxvaroMimeStoreExpander.IxvaroMimeStoreExpanderType MimeExpanderType { get; set; }

        #endregion

        #region [Methods]

        /// <summary>
        /// The URI has the form "offset,length", as built in ExpandMimeStoreItem. For "1024,512"
        /// the item starts at byte 1024 and is 512 bytes long. A missing length or a non-numeric
        /// part throws. A non-null buffer wins over the path.
        /// </summary>
        public static IxvaroMimeStoreExpander.MimeStoreItem MimeStoreItemFromCompositeUri( string storeFilePath, byte[] storeFileBuffer, string compositeUri )
        {
            var locator = compositeUri.Split(',');
            var mimeStoreItem = new IxvaroMimeStoreExpander.MimeStoreItem(Convert.ToInt64(locator[0]), Convert.ToInt32(locator[1]));

            if (storeFileBuffer != null)
                mimeStoreItem.MimeSourceArray = storeFileBuffer;
            else
                mimeStoreItem.MimeStoreFile = storeFilePath;

            return mimeStoreItem;
        }

        public override void ExpandAll( DpsDocument parentDoc, byte[] parentBuffer )
        {
            Log.Debug("MimeStoreExpander::ExpandAll - File:{0}", parentDoc.FullPath);
            // The Expand flag is set before any early return, so it is recorded even for an empty
            // or unreadable store.
            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

            var exp = new IxvaroMimeStoreExpander.MimeStoreExpanderFactory().GetMimeStoreExpander(MimeExpanderType);
            MimeStoreItems items;

            // Offset calculated in previous step
            if (!string.IsNullOrEmpty(parentDoc.AdditionalData))
            {
                // A non-empty AdditionalData is handled as a chunk's serialized item list; those
                // items are expanded directly, without parsing or counting the store.
                var infoList = MimeStoreInfo.GetDeserializedMimeStoreInfoList(parentDoc.AdditionalData);
                ExpandMimeStoreSection(parentDoc, parentBuffer, infoList, exp);
                return;
            }

            // Calculating how many mails are in the store
            try
            {
                // The buffer, when present, is parsed instead of the working file. An empty store
                // ends with no children. A parse failure is attached to the parent as a
                // ParseException rather than thrown.
                if (parentBuffer != null)
                    exp.ParseStream(parentBuffer);
                else
                    exp.ParseFile(parentDoc.WorkingFile);

                items = exp.GetItems();
                if (items.Count == 0)
                    return;
            }
            catch (Exception e)
            {
                Log.Warning("Error opening Mailstore - " + e);
                parentDoc.Exceptions.Add(new ParseException(AssociatedCategory, SubProcessFlags.Expand, e.Message, e));
                return;
            }

            // Update
            if (parentDoc.Depth == 0)
            {
                // Only a top-level document gets count-based progress; it is seeded with
                // StartAtOffset so that earlier work counts as done.
                parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, items.Count)
                {
                    NumDocsCompletedPreviously = StartAtOffset
                };
            }

            // This is a very large store and will be inventoried and split into several
            // identical child folders
            if (ShouldInventoryContainer(parentDoc.Size, 0, items.Count, MinMailstoreInventoryEntries))
            {
                Log.Info("Determining lists of messages to assign to each agent.");

                // Integer division gives each agent splitSize messages, and the last agent also
                // takes the remainder. With 10 messages and 3 agents, splitSize is 3, so the
                // agents get messages 1-3, 4-6 and 7-10.
                var splitSize = items.Count / MaxContainerIngestionAgents;

                for (var agentNum = 0; agentNum < MaxContainerIngestionAgents; agentNum++)
                {
                    var begin = splitSize * agentNum;
                    var numMessages = agentNum == (MaxContainerIngestionAgents - 1) ? items.Count - begin : splitSize;

                    Log.Info($"Agent #{agentNum + 1} will process messages #{begin + 1} to #{begin + numMessages}.");

                    var infoList = new System.Collections.Generic.List<MimeStoreInfo>();

                    for (var itemIndex = begin; itemIndex < begin + numMessages; itemIndex++)
                    {
                        var info = new MimeStoreInfo((IxvaroMimeStoreExpander.MimeStoreItem)items[itemIndex]);
                        infoList.Add(info);
                    }

                    // The chunk is serialized with the counterpart of the deserializer used above
                    // and queued as an inventory entry; this agent expands none of these messages
                    // itself.
                    var serializedInfoList = MimeStoreInfo.GetSerializedMimeStoreInfoList(infoList);
                    DpsEmailFromContainerInventoryEntry(parentDoc, string.Empty, serializedInfoList, 0);
                }

                Log.Info("Mailstore chunks queued for multi-agent processing.");
                return;
            }

            ExpandMimeStore(parentDoc, parentBuffer, items, exp);
            Log.Debug("MimeStoreExpander::ExpandAll END");
        }


        public override DpsDocument ExpandSingle( DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri )
        {
            // The message is rebuilt from the locator, extracted and parsed before the child
            // exists, so the child's title comes from the subject.
            var item = MimeStoreItemFromCompositeUri(parentDoc.WorkingFile, parentBuffer, targetUri.Locator);
            var isoftByteMsg = new IxvaroMimeStoreExpander.MimeStoreExpanderFactory().GetMimeStoreExpander(MimeExpanderType).ExtractItemToStream(item);
            var msg = ISoftMime.ToIndependentSoftMessage("", isoftByteMsg);

            var title = MailUtil.FileTitleFromSubject(msg.Subject, "eml");
            var document = parentDoc.NewEmailFromStore(title, "", parentDoc.EmbedOffset, targetUri.Locator, 0);

            document.IsReanalyzedDoc = true;
            document.AppliedProcesses |= SubProcessFlags.Expand;

            if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk && isoftByteMsg != null)
                SaveMessageAsBytesToDisk(isoftByteMsg, document);

            DocumentExpanded(document);

            var fileExpander = new MimeFileExpander(this);
            fileExpander.ExpandAll(document, msg);

            return document;
        }


        public override void ExtractFile( string parentFilePath, byte[] parentBuffer, UriNavigator navigator )
        {
            if (Cancelled)
                return;

            var item = MimeStoreItemFromCompositeUri(parentFilePath, parentBuffer, navigator.CurrentPoint.Locator);
            var exp = new IxvaroMimeStoreExpander.MimeStoreExpanderFactory().GetMimeStoreExpander(MimeExpanderType);

            // At the final navigator point the message is written straight to the output file.
            // Otherwise the navigator advances and the message bytes go to a MIME message
            // sub-expander, which follows the rest of the path.
            if (navigator.IsEndPoint)
                exp.ExtractItemToFile(item, navigator.OutputFile);
            else
            {
                navigator.CurrentPointIndex++;
                var msgExp = CreateSubExpander(Expanders.MimeMessageExpander, false);

                msgExp.ExtractFile(parentFilePath, exp.ExtractItemToStream(item), navigator);
            }
        }

        #endregion

        #region [Private Methods]

        /// <summary>
        /// Iterates the items of a mail store and expands each of them as an e-mail
        /// below the parent DpsDocument.
        /// </summary>
        /// <param name="parentDoc"></param>
        /// <param name="parentBuffer"></param>
        /// <param name="contents">The items found in the mail store</param>
        /// <param name="expander"></param>
        private void ExpandMimeStore( DpsDocument parentDoc, byte[] parentBuffer, IxvaroMimeStoreExpander.MimeStoreItems contents, IxvaroMimeStoreExpander.IMimeStoreExpander expander )
        {
            Log.Info("This agent is processing all messages in this mailstore.");

            foreach (IxvaroMimeStoreExpander.MimeStoreItem idx in contents)
            {
                if (Cancelled)
                    return;

                // Must increment before checking StartAtOffset
                if (++CurrentOffset < StartAtOffset)
                {
                    // CurrentOffset is incremented before the test, so if it starts at 0 and
                    // StartAtOffset is 3, the first two items only pulse and the third is
                    // expanded.
                    OnPulse(null);
                    continue;
                }

                if (parentBuffer == null)
                    idx.MimeStoreFile = parentDoc.WorkingFile;
                else
                    idx.MimeSourceArray = parentBuffer;

                ExpandMimeStoreItem(parentDoc, idx, expander);

                // The argument is true when CurrentOffset equals the item count, which is the last
                // item when counting began at 0.
                ShowProgress(CurrentOffset == contents.Count);
            }
        }


        /// <summary>
        /// Extracts a mail store item with the expander, creates an e-mail document for it
        /// below the parent and expands the message.
        /// </summary>
        /// <param name="parentDoc"></param>
        /// <param name="item"></param>
        private void ExpandMimeStoreItem( DpsDocument parentDoc, IxvaroMimeStoreExpander.MimeStoreItem item, IxvaroMimeStoreExpander.IMimeStoreExpander expander )
        {
            Log.Debug("[EMAIL  Start]  Index:{0}    Offset:{1}   Location:{2}", item.MessageIndex, item.Offset, parentDoc.FullPath);

            // The locator uses the "offset,length" form that MimeStoreItemFromCompositeUri parses,
            // so the child can later be re-extracted.
            var msgExp = new MimeFileExpander(this);
            var childLocator =  item.Offset + "," + item.Length;
            var title = "";
            DpsEmail email = null;
            Independentsoft.Msg.Message msg = null;
            byte[] isoftByteMsg = null;

            try
            {
                isoftByteMsg = expander.ExtractItemToStream(item);

                // A null extraction leaves msg null and the title empty; the child is still
                // created but gets no message expansion.
                if (isoftByteMsg != null)
                {
                    msg = ISoftMime.ToIndependentSoftMessage("", isoftByteMsg);
                    title = MailUtil.FileTitleFromSubject(msg.Subject, "eml");
                }

                email = parentDoc.NewEmailFromStore( title, "", CurrentOffset, childLocator, item.Length );
            }
            catch (Exception ex)
            {
                Log.Error($"Error processing message: {parentDoc.FullPath} | {title} | CurrentOffset: {CurrentOffset} | Locator: {childLocator}{Environment.NewLine}{ex.ToLogMessage(20)}");

                // If the failure happened before the child existed, a placeholder with an empty
                // title and zero length is created, so the item still yields a document that
                // carries the error.
                email ??= parentDoc.NewEmailFromStore( "", "", CurrentOffset, childLocator, 0 );

                email.Exceptions.Add(new ParseException(FileCategory.MailFileMime, SubProcessFlags.Expand, $@"{ex.Message} @{CurrentOffset}:({childLocator})", ex));
            }

            if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk && isoftByteMsg != null)
                SaveMessageAsBytesToDisk(isoftByteMsg, email);

            DocumentExpanded(email);

            if (msg != null)
                 msgExp.ExpandAll(email, msg);
                 
            // The cast relies on this being the ContainerCountProgress created in ExpandAll; the
            // completed count becomes the current offset.
            if (parentDoc.ContainerProgress != null)
                ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted = CurrentOffset;

            Log.Debug("[EMAIL  End]  Index:{0}    Offset:{1}   Location:{2}", item.MessageIndex, item.Offset, parentDoc.CompositeName);
        }


        /// <summary>
        /// Examines a DpsDocument by enumerating the MimeStore item that makes it up, and
        /// expands each
        /// </summary>
        /// <param name="parentDoc"></param>
        /// <param name="parentBuffer"></param>
        /// <param name="infoList"></param>
        private void ExpandMimeStoreSection( DpsDocument parentDoc, byte[] parentBuffer, MimeStoreInfo[] infoList, IxvaroMimeStoreExpander.IMimeStoreExpander expander )
        {
            // The chunk's range comes from the first and last entries, so it is only correct when
            // the entries are in message order. ValidateContainerChunkStartingPoint can end the
            // chunk before any item is touched.
            var firstItem = infoList[0].MessageIndex;
            var lastItem = infoList[infoList.Length - 1].MessageIndex;

            if (!ValidateContainerChunkStartingPoint(parentDoc, firstItem, lastItem))
                return;

            Log.Info($"This agent is processing messages #{firstItem} to #{lastItem}, resuming at #{StartAtOffset}.");

            foreach (var info in infoList)
            {
                if (Cancelled)
                    return;

                // CurrentOffset is set from MessageIndex rather than incremented, so resuming uses
                // positions in the whole store. With StartAtOffset 120, entries with index 119 or
                // lower only pulse.
                CurrentOffset = info.MessageIndex;

                if (CurrentOffset < StartAtOffset )
                {
                    OnPulse(null);
                    continue;
                }

                // Each item is rebuilt from its saved offset, length and index against the file or
                // the buffer, so the store is never reparsed.
                IxvaroMimeStoreExpander.MimeStoreItem item = parentBuffer == null
                    ? new IxvaroMimeStoreExpander.MimeStoreItem(parentDoc.WorkingFile, info.Offset, info.Length, info.MessageIndex)
                    : new IxvaroMimeStoreExpander.MimeStoreItem(null, info.Offset, info.Length, info.MessageIndex, parentBuffer);
                ExpandMimeStoreItem(parentDoc, item, expander);

                // The argument is true only for the chunk's first and last messages.
                ShowProgress(CurrentOffset == firstItem || CurrentOffset == lastItem);
            }
        }

        #endregion
    }
}
