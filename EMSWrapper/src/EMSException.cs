/*
 * Carries an error code and description from the EMS service; EMSUtil raises it when a reply
 * reports failure.
 */
using System;

/// <summary>
///  Throws an EMS error
/// </summary>
public class EMSException : Exception
{
    public string errorCode { get; private set; }
    public string errorDesc { get; private set; }
    public EMSException(string errorDesc,string errorCode)
    {
        this.errorCode = errorCode;
        this.errorDesc = errorDesc;
    }
    /// <summary>
    /// errorCode stays null with this constructor.
    /// </summary>
    public EMSException(string errorDesc)
    {
        this.errorDesc = errorDesc;
    }
}
