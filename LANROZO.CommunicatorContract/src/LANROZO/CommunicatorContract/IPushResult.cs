/*
 * Carries a push outcome: the document numbers involved, a success flag and an exception for a
 * failure.
 */
using System;
using System.Collections.Generic;

namespace LANROZO.CommunicatorContract
{
    public interface IPushResult
    {
        ICollection<int> DocumentNumbers { get; set; }

        bool IsSuccessful { get; set; }

        Exception ErrorResult { get; set; }
    }
}
