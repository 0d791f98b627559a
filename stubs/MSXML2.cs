// Stand-in for Microsoft XML (MSXML2), a Windows COM library that no registry serves.
// CPHandler only passes documents through, so the interface has no member.
namespace MSXML2
{
    public interface IXMLDOMDocument2
    {
    }
}
