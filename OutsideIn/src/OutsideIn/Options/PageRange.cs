namespace OutsideIn.Options
{
	/// <summary>
	/// Summary description for PageRange.
	/// </summary>
	public class PageRange
	{
		private bool m_PrintAll = true;
		private int m_StartPage;
		private int m_StopPage;
        #region Public Properties

        /// <summary>
        /// Getter and setter to see whether all the page to be printed or not
        /// </summary>
        public bool PrintAll {
            get { return m_PrintAll; }
            set { m_PrintAll = value; }
        }

        /// <summary>
        /// Gets and sets start page
        /// </summary>
        public int StartPage {
            get { return m_StartPage; }
            set { m_StartPage = value; }
        }

        /// <summary>
        /// Gets and sets stop page
        /// </summary>
        public int StopPage {
            get { return m_StopPage; }
            set { m_StopPage = value; }
        }

        #endregion

        /// <summary>
        /// Constructors, initialize all fields to default
        /// </summary>
        public PageRange() {
            m_PrintAll = true;
        }

        /// <summary>
        /// Paramerized Constructor, to initialize the specified ranges.
        /// </summary>
        /// <param name="StartPage">Page number where to begin print.</param>
        /// <param name="StopPage">Page number to end print.</param>
        public PageRange(int StartPage, int StopPage) {
			// Checked before the order test, so a negative value always gets the "negative"
			// message.
			if (StartPage < 0 || StopPage < 0) {
				throw new OutsideInException("Page numbers should not be negative.");
			}
            // A StopPage of 0 skips the order check, so (5, 0) is accepted; 0 appears to mean no
            // end page, as the one-argument constructor also sets it.
            if ((StopPage != 0) && (StartPage > StopPage)) {
                throw new OutsideInException("Start Page should be less than or equal to stop page");
			}
            m_PrintAll = false;
            m_StartPage = StartPage;
            m_StopPage = StopPage;
        }

		public PageRange(int StartPage) {
			if (StartPage < 0) {
				throw new OutsideInException("Page numbers should not be negative.");
			}
			m_PrintAll = false;
			m_StartPage = StartPage;
			// A stop page of 0 passes the range on with no upper bound.
			m_StopPage = 0;
		}

	}
}
