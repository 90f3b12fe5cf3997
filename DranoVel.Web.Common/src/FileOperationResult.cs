/*
 * Names OperationResult specialised for UploadFileModel items, adding no members.
 */
using DranoVel.Web.Common.Helper; 

namespace DranoVel.Web.Common
{
    public class FileOperationResult : OperationResult<UploadFileModel>
    {

    }
}
