/*
 * Creates the tray services object, letting Create event subscribers supply one before falling
 * back to a new IPC client. The event is raised with a null sender; when several handlers set
 * Service, the value left after the last one is used.
 */
using System;

namespace Obrabex.Sdx.Common
{
    public class CreateTrayServiceEventArgs : EventArgs
    {
        public ITrayServices Service { get; set; }
    }

    public static class TrayServiceFactory
    {
        private static EventHandler<CreateTrayServiceEventArgs> CreateEvent;

        public static event EventHandler<CreateTrayServiceEventArgs> Create
        {
            add { CreateEvent += value; }
            remove { CreateEvent -= value; }
        }

        /// <summary>
        /// Creates the service.
        /// </summary>
        public static ITrayServices CreateService(bool useEvent)
        {
            var args = new CreateTrayServiceEventArgs();

            if (useEvent)
            {

                OnCreate(args);

            }

            // With useEvent false, or no handler setting Service, each call returns a new IPC
            // client.
            return args.Service ?? new IpcClientServices();
        }

        /// <summary>
        /// Creates the service.
        /// </summary>
        public static ITrayServices CreateService()
        {
            return CreateService(true);
        }

        private static void OnCreate(CreateTrayServiceEventArgs args)
        {
            if (CreateEvent != null)
            {
                CreateEvent(null, args);
            }
        }
    }
}
