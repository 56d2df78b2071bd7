/*
 * Holds three fixed server host names as shared read-only instances, each created once when the
 * static class is first used.
 */
namespace Obrabex.Libraries.Registrar
{
    public static class EsiServers
    {
        public static readonly Server Choppers = Server.Create("esi.dev.example");
        public static readonly Server Switch = Server.Create("switch.service.example");
        public static readonly Server Sdx = Server.Create("sdx.service.example");

        public class Server
        {
            public string Name { get; }

            /// <summary>
            /// Private, so instances come only through Create, and Name cannot change after that.
            /// </summary>
            private Server(string name)
            {
                Name = name;
            }

            public static Server Create(string name)
            {
                return new Server(name);
            }
        }
    }
}
