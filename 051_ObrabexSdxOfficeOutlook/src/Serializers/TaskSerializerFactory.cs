/*
 * Factory that returns the same shared ObrabexTaskSerializer instance on every Create call.
 */
namespace Obrabex.Sdx.Office.Outlook.Serializers
{
    sealed class TaskSerializerFactory : IObrabexSerializerFactory
    {
        public IObrabexSerializer Create()
        {
            return ObrabexTaskSerializer.Create();
        }
    }
}
