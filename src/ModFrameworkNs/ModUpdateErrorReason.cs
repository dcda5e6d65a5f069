/*
 * Carries an error category plus the channel's message text; this is what
 * ICanUploadChannel.UpdateModData passes to its onFailed callback.
 */
namespace ModFrameworkNs
{
    /// <summary>
    /// 模组上传失败的原因：类型加上渠道给出的说明
    /// </summary>
    public class ModUpdateErrorReason
    {
        public enum Type
        {
            FileNotExist,
            NotOwner,
            PreviewImageSizeError,
            Other,
        }

        public Type ErrorType;

        public string Message;

        public ModUpdateErrorReason(Type errorType, string message)
        {
            ErrorType = errorType;
            Message = message;
        }
    }
}
