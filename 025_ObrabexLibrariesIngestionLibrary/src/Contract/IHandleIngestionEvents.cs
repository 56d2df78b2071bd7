namespace Obrabex.Libraries.IngestionLibrary.Contract
{
    public interface IHandleIngestionEvents
    {
    }
}
