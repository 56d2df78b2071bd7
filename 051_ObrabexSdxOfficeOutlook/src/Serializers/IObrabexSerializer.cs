
/*
 * Load returns an XmlSerializer for the type given as the generic argument.
 */
namespace Obrabex.Sdx.Office.Outlook.Serializers
{
    public interface IObrabexSerializer
    {
        System.Xml.Serialization.XmlSerializer Load<T>();
    }
}
