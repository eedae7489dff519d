using System;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Dps.Mail.Mime;

namespace IXVARO.Dps.Mail
{
    /// <summary>
    /// Shared expansion of a single mail message for both the Independentsoft and the Aspose
    /// message models.
    /// </summary>
    public abstract class EmailFileExpanderBase : ExtractableNativesExpanderBase
    {
        #region constructors

        protected EmailFileExpanderBase()
        {
        }

        protected EmailFileExpanderBase(ExpanderBase parentLister)
            : base(parentLister)
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// Expands all msg into their corresponding parent document.
        /// </summary>
        /// <param name="parentEmail">Parent document where PST/MSG exists.</param>
        /// <param name="parentMessageExpander">Lister instance of parent document.</param>
        /// <param name="parentMessage">Message</param>
        public void ExpandAllFromMessage(DpsEmail parentEmail, ExpanderBase parentMessageExpander, Independentsoft.Msg.Message parentMessage)
        {
            // Failures are recorded on the parent as listing exceptions, so one bad message does
            // not stop the caller.
            try
            {
                IXVARO.Dps.Mail.Outlook.PstNetPstUtil.SubProcessMessage(parentEmail, parentMessageExpander, parentMessage);

                //expand all mail attachments only if process is enabled
                if (ExpandEmailAttachments && (parentMessage.Attachments.Count > 0))
                {
                    var itemLister = new PstNetPstItemExpander(this);
                    itemLister.ListContents(parentEmail, parentMessage);
                }
            }
            catch (Exception ex)
            {
                parentEmail.Exceptions.Add(
                    new ListingException(parentMessageExpander.ExpanderType, ex.Message, ex));
            }
        }

        public void ExpandAllFromMessage(DpsEmail parentEmail, ExpanderBase parentMessageExpander, Aspose.Email.Mapi.MapiMessage parentMessage)
        {
            try
            {
                IXVARO.Dps.Mail.Outlook.AsposePstUtil.SubProcessMessage(parentEmail, parentMessageExpander, parentMessage);

                //expand all mail attachments only if process is enabled
                if (ExpandEmailAttachments && (parentMessage.Attachments.Count > 0))
                {
                    var itemLister = new AsposePstItemExpander(this);
                    itemLister.ListContents(parentEmail, parentMessage);
                }
            }
            catch (Exception ex)
            {
                parentEmail.Exceptions.Add(
                    new ListingException(parentMessageExpander.ExpanderType, ex.Message, ex));
            }
        }

        internal void ExtractFile(Independentsoft.Msg.Message message, UriNavigator navigator)
        {
            if (Cancelled) return;

            var transactor = new PstNetPstItemExpander(this);
            
            //as existing spelt implementation calls preprocess smime with hashstream false. 
            //keeping it same as these both could yield different MD5 and SHA hashes.
            ISoftMime.PreprocessSmime(message, false);

            transactor.ExtractFile(message, navigator, false);
        }

        internal void ExtractFile(Aspose.Email.Mapi.MapiMessage message, UriNavigator navigator)
        {
            if (Cancelled) return;

            var transactor = new AsposePstItemExpander(this);

            //as existing spelt implementation calls preprocess smime with hashstream false. 
            //keeping it same as these both could yield different MD5 and SHA hashes.
            AsposeMime.PreprocessSmime(message, false);

            transactor.ExtractFile(message, navigator, false);
        }
        #endregion
    }
}
