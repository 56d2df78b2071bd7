/*
 * Create takes no arguments and hands out an IObrabexSerializer.
 */
namespace Obrabex.Sdx.Office.Outlook.Serializers
{
    public interface IObrabexSerializerFactory  
    {
        IObrabexSerializer Create();
    }
}
