/*
 * Keeps opinion ids per email identifier: add, update returning the resulting container, delete,
 * and check whether a container exists.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores
{
    internal interface IOpinionIdStore
    {
        void Add(string emailIdentifier, IEnumerable<string> opinionIds);
        Data.OpinionContainer Update(string emailIdentifier, IEnumerable<string> opinionIds);
        void Delete(string emailIdentifier);
        bool ContainerExists(string emailIdentifier);
    }
}
