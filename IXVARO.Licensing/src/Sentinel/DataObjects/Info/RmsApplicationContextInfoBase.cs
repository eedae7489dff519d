namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    /// <summary>
    /// Every subclass reads from the root node "sentinelInfo" and passes only its own subnode name,
    /// such as "appContext" or "client".
    /// </summary>
    public abstract class RmsApplicationContextInfoBase : RmsInfoBase
    {
        /// <summary>
        /// The cstr for this class...
        /// </summary>
        /// <param name="subNodeName"></param>
        protected RmsApplicationContextInfoBase(string subNodeName) : base("sentinelInfo", subNodeName)
        {
        }
    }
}
