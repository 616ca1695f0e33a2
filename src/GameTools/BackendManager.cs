namespace GameTools
{
    /// <summary>
    /// Online backends derive from this to supply the user ID and the two sign-in entry points.
    /// </summary>
    public abstract class BackendManager : ManagerBase
    {
        #region ENUMS

        public enum StatusCode
        {
            eNone,
            eWorking,
            eSuccess,
            eError,
            eCanceled,
            eNotSupported
        }
        #endregion

        public abstract string GetUserID();
        //initiates a sign in attempt
        public abstract void AuthenticateAnonymously();
        //initiates a sign in attempt
        public abstract void SocialAuthenticate();
    }
}
