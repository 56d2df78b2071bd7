/*
 * Declares the callback that receives each batch of processed mails, typed on the abstract
 * IngestableMail base.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obrabex.Libraries.IngestionLibrary.Models;

namespace Obrabex.Libraries.IngestionLibrary.Contract
{
    public interface IHandleIngestionProcessEvent
    {
        Task LoadProcessed(IEnumerable<IngestableMail> ingestedMailItems);
    }
}
