namespace AlviLin.DataDomain.Common.Models.Constants
{
    /// <summary>
    /// Values of Media.RemoteLocation for attachments that need no remote upload.
    /// </summary>
    public static class MediaConstants
    {
        public const string IsSigned = "IsSigned";
        public const string HasRemoteValue = "HasRemoteValue";
    }
}
