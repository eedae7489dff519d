/*
 * Exposes a case's email threading setting as one bool and applies changes to it.
 * EmailThreadingManager builds EmailThreadingProperties from the case properties, and a caller
 * edits Properties and then calls UpdateProperties. That method writes the bool back as
 * EmailThreadingDelay. When the value changed and the case has inventory items, it then queues an
 * email threading job or cancels running threading agents. EmailThreadMetadata copies one
 * EdaThreadItem's thread fields into a read-only view.
 */
using EdaIntegrationContract.EmailThreading;
using IXVARO.Eda;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using Ixvaro.EdaIntegration.Case;
using System.Linq;

namespace Ixvaro.EdaIntegration.EmailThreading
{
	public class EmailThreadingManager : IEmailThreadingManager
    {
        ApiEnvironment _apiEnvironment;
        IEdaCase EdaCase;
        /// <summary>
        /// The snapshot is taken at construction, and edits to it reach the case only through
        /// UpdateProperties.
        /// </summary>
        public IEmailThreadingProperties Properties { get; private set; }

        internal EmailThreadingManager(ApiEnvironment env, IEdaCase edaCase)
        {
            _apiEnvironment = env;
            EdaCase = edaCase;
            Properties = new EmailThreadingProperties(edaCase.Properties);
        }

        public void UpdateProperties()
        {
            // This comparison must run before CopyTo overwrites the case settings. It is true
            // whenever the requested value differs from the case's current EmailThreadingEnabled,
            // whether it is switching on or off.
            bool disabledThreading = Properties.EmailThreadingEnabled != EdaCase.Properties.EmailThreadingEnabled;
            ((EmailThreadingProperties)Properties).CopyTo(EdaCase.Properties);

            // A case without inventory items gets its setting changed, but no job is queued and no
            // agent is cancelled.
            bool hasItems = EdaCase.InventoryItemModel.GetCountOfInventoryItems() > 0;

            if (disabledThreading && hasItems)
            {
                // Read after CopyTo, so this is the newly applied setting: StartAutomatically queues
                // maintenance, WaitForUser stops running maintenance.
                switch (EdaCase.Properties.EmailThreadingDelay)
                {
                    case ProcessDelayActions.StartAutomatically:
                        EdaCase.JobsModel.AddJob(Activities.EmailThreading);
                        // The case listing is also marked as having pending work, alongside the
                        // queued job.
                        _apiEnvironment.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
                        break;
                    case ProcessDelayActions.WaitForUser:
                        // Only agents of this case, matched by Uuid, whose process is running and
                        // whose activity is EmailThreading are cancelled.
                        var agents = EdaCase.EdaEnvironment.EdaAgents.GetAllNonCancelledAgentsForCase(EdaCase.Properties.Uuid)
                            .Where(x => x.IsProcessRunning() && x.Activity == Activities.EmailThreading);

                        foreach (var agent in agents)
                        {
                            EdaCase.EdaEnvironment.EdaAgents.CancelAgent(agent.Uid);
                        }
                        break;
                }
            }
        }
    }

    public class EmailThreadingProperties : Case.CasePropertiesGroup, IEmailThreadingProperties
    {
        public bool EmailThreadingEnabled { get; set; }

        internal EmailThreadingProperties(CaseProperties caseProperties)
		{
            // Any delay other than StartAutomatically reads as false.
            EmailThreadingEnabled = caseProperties.EmailThreadingDelay == ProcessDelayActions.StartAutomatically;
		}

        /// <summary>
        /// Writing back maps false to WaitForUser, so a case loaded with some other delay value is
        /// rewritten to WaitForUser.
        /// </summary>
        internal override void CopyTo(CaseProperties caseProperties)
        {
            caseProperties.EmailThreadingDelay = EmailThreadingEnabled ? ProcessDelayActions.StartAutomatically
                : ProcessDelayActions.WaitForUser;
        }
    }

    internal class EmailThreadMetadata : IEmailThreadMetadata
    {
        internal EmailThreadMetadata(EdaThreadItem threadItem)
        {
            // An item counts as inclusive when either its attachment flag or its message flag is
            // set.
            IsInclusive = threadItem.IsInclusiveAttach || threadItem.IsInclusiveMessage;
            InclusiveReason = threadItem.InclusiveReason;
            IsMessage = threadItem.IsEmail;
            MessageId = threadItem.MessageId;
            ParentId = threadItem.ParentId;
            ThreadId = threadItem.ThreadId;
            ThreadIndex = threadItem.ThreadIndex;
            ThreadSize = threadItem.ThreadSize;
            ThreadSort = threadItem.ThreadSort;
            Level = threadItem.Level;
        }

        public string InclusiveReason { get; private set; }
        public int Level { get; }
        public bool IsInclusive { get; private set; }
        public bool IsMessage { get; private set; }
        public int? MessageId { get; private set; }
        public int? ParentId { get; private set; }
        public int? ThreadId { get; private set; }
        public string ThreadIndex { get; private set; }
        public int ThreadSize { get; private set; }
        public int ThreadSort { get; private set; }
    }
}
