/*
 * Routes a request to its handler by protocol number. The lookup table is built once by
 * reflection, creating one instance of each concrete AbstractService subclass to read its
 * ProtocolValue. Process then creates a fresh instance per request, checks the parsed JSON and
 * runs the service inside a lock. Every outcome, failures included, comes back as a JSON string
 * carrying a status.
 */
namespace Server.System
{
    public static class ProtocolProcessor
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        public static string version = "";
        public static string cryptoData;

        // protocol number -> service class, read from each service's ProtocolValue()
        private static readonly Dictionary<int, Type> services = typeof(AbstractService).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(AbstractService)) && !type.IsAbstract)
            .ToDictionary(type => (int)((AbstractService)Activator.CreateInstance(type)).ProtocolValue());

        /// <summary>
        /// The services share the DbContexts in Statics, so one request runs at a time.
        /// </summary>
        public static string Process(int protocol, string json)
        {
            // Unknown numbers return notFound before any service is created or the lock is taken.
            if (!services.TryGetValue(protocol, out Type type))
                return new Resp { status = (int)Error.notFound }.ToJson();

            AbstractService service = (AbstractService)Activator.CreateInstance(type);
            lock (services)
            {
                try
                {
                    if (!service.Requst(json).IsReceivedAllField())
                        return new Resp { status = (int)Error.errordata }.ToJson();

                    return service.Process();
                }
                catch (RuntimeException ex)
                {
                    // A RuntimeException reports its own Error and is logged at Info; other
                    // exceptions are logged as errors and reported as unknown.
                    logger.Info($"{(Protocol)protocol} : {ex.Message}");
                    return new Resp { status = (int)ex.error }.ToJson();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return new Resp { status = (int)Error.unknown }.ToJson();
                }
            }
        }
    }
}
