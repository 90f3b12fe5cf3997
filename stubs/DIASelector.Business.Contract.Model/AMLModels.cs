// Stand-in for the DIASelector contract models (outside code, not served). DranoVel.Web.Common ModifyAMLModel only
// holds these as property types and reads no member of them.
namespace DIASelector.Business.Contract.Model
{
    public class RootAMLModel
    {
    }

    public class ExtendedRootAMLModel
    {
    }
}
