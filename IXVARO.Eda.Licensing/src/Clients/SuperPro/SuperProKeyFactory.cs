/*
 * Builds SuperproKey objects from four collaborators: a subscription date retriever, a last-run
 * date retriever, an internet date retriever and a core. Each can be supplied through a write-only
 * property before Create is called. Any left unset is built with a default on first use and stored
 * in its field, so later Create calls share the same instances.
 */
using IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers;
using IXVARO.Eda.Licensing.Dates;

namespace IXVARO.Eda.Licensing.Clients.SuperPro
{
    internal class SuperProKeyFactory : ISuperProKeyFactory
    {
        private IDateRetriever _internetDateRetriever;
        private ISuperProCore _superProCore;
        private ISuperProLastRunDateRetriever _superProLastRunDateRetriever;
        private ISuperProSubscriptionDateRetriever _superProSubscriptionDateRetriever;

        /// <summary>
        /// Assigning replaces the stored instance, so a value set after a Create call affects only
        /// keys created afterwards.
        /// </summary>
        public IDateRetriever InternetDateRetriever
        {
            set { _internetDateRetriever = value; }
        }

        public ISuperProCore SuperProCore
        {
            set { _superProCore = value; }
        }

        public ISuperProLastRunDateRetriever SuperProLastRunDateRetriever
        {
            set { _superProLastRunDateRetriever = value; }
        }

        public ISuperProSubscriptionDateRetriever SuperProSubscriptionDateRetriever
        {
            set { _superProSubscriptionDateRetriever = value; }
        }

        public SuperproKey Create()
        {
            // Arguments are evaluated left to right, so any missing defaults are created in the
            // order subscription, last-run, internet, core.
            return new SuperproKey(CreateSuperProSubscriptionDateRetriever(), CreateSuperProLastRunDateRetriever(), CreateInternetDateRetriever(), CreateSuperProCore());
        }

        private IDateRetriever CreateInternetDateRetriever()
        {
            // The assignment inside ?? caches the default. A null value, including one set through
            // the property, counts as unset and is replaced here.
            return _internetDateRetriever ?? (_internetDateRetriever = IXVARO.Eda.Licensing.Dates.InternetDateRetriever.Factory.Create());
        }

        private ISuperProCore CreateSuperProCore()
        {
            return _superProCore ?? (_superProCore = new SuperProCore());
        }

        private ISuperProLastRunDateRetriever CreateSuperProLastRunDateRetriever()
        {
            return _superProLastRunDateRetriever ?? (_superProLastRunDateRetriever = new SuperProLastRunDateRetriever());
        }

        private ISuperProSubscriptionDateRetriever CreateSuperProSubscriptionDateRetriever()
        {
            return _superProSubscriptionDateRetriever ?? (_superProSubscriptionDateRetriever = new SuperProSubscriptionDateRetriver());
        }
    }
}
