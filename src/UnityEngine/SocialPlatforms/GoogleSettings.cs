#region


#endregion

namespace UnityEngine.SocialPlatforms
{
    #region GPGACState enum

    //Storing achievement's state internally for easy access            
    internal enum GPGACState
    {
        /// <summary>
        /// Values run 0 to 2 in this order.
        /// </summary>
        State_Unlocked,
        State_Revealed,
        State_Hidden
    }

    #endregion

    #region GPGACType enum

    //Storing achievement's type internally for easy access            
    internal enum GPGACType
    {
        /// <summary>
        /// Standard is 0 and Incremental is 1.
        /// </summary>
        Type_Standard,
        Type_Incremental
    }

    #endregion
}
