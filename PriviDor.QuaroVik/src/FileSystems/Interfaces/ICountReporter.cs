namespace PriviDor.QuaroVik.FileSystems.Interfaces
{
    /// <summary>
    /// Interface for models that provide counting functionality for Cellebrite processing.
    /// </summary>
    public interface ICountReporter
    {
        /// <summary>
        /// The type of counter this reporter represents.
        /// </summary>
        CounterTypes CounterType { get; }

        /// <summary>
        /// Enumeration of counter types available for models.
        /// </summary>
        public enum CounterTypes
        {
            /// <summary>
            /// Call log counting.
            /// </summary>
            Call = 0,
            /// <summary>
            /// Chat session counting.
            /// </summary>
            Chat = 1,
            /// <summary>
            /// Chat message counting.
            /// </summary>
            ChatMessage = 2,
            /// <summary>
            /// Instant message counting.
            /// </summary>
            InstantMessage = 3,
            /// <summary>
            /// Named contact counting.
            /// </summary>
            NamedContact = 4,
            /// <summary>
            /// Voicemail counting.
            /// </summary>
            VoiceMail = 5,
        }
    }
}
