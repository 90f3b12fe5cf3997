/*
 * Pairs a DownloadFileModel with a RootAMLModel; the subclass adds an ExtendedRootAMLModel
 * alongside both inherited properties.
 */
using DIASelector.Business.Contract.Model;

namespace DranoVel.Web.Common
{
    public  class ModifyAMLModel
    {
        public  DownloadFileModel DownloadFileModel { get; set; }
        public  RootAMLModel RootAMLModel { get; set; }
    }

    public class ExtendedModifyAMLModel : ModifyAMLModel
    {
        public  ExtendedRootAMLModel ExRootAMLModel { get; set; }
    }
}
