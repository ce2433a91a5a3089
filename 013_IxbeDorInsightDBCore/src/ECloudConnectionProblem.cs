namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Represents possible problems when loading cloud project 
    /// </summary>
    public enum ECloudConnectionProblem
    {
        /// <summary>
        /// Project does not exist
        /// </summary>
        ProjectNotExist,
        
        /// <summary>
        /// User is disabled
        /// </summary>
        UserIsDisabled,

        /// <summary>
        /// Incorrect login or password was provided
        /// </summary>
        InvalidCredentials,

        /// <summary>
        /// Not enough permissions to access cloud project
        /// </summary>
        AccessDenied,

        /// <summary>
        /// There is no registered user with the specified email
        /// </summary>
        NoUserPresent,

        /// <summary>
        /// Unknown error
        /// </summary>
        Unknown,
    }
}
