/*
 * Adds a task to the session's task collection, forwarding it as given. Being internal, the class
 * is reached through the IRequireTaskUpdate that RegisterRequirements returns.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.TaskManager;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    internal class RequireTaskUpdate : IRequireTaskUpdate
    {

        private readonly IEsiSession _esiSession;

        public RequireTaskUpdate(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }
        public void Add(BaseTask baseTask)
        {
            _esiSession.Tasks().Add(baseTask);
        }
    }
}
