/*
 * Declares the handler contract: a service parses JSON into a Req that reports whether every field
 * arrived, then Process builds the reply; RuntimeException carries an Error status.
 */
using Newtonsoft.Json;

namespace Server.System
{
    public abstract class AbstractService
    {
        public abstract string Process();
        public abstract Protocol ProtocolValue();
        public abstract Req Requst(string json);
    }

    public abstract class Req
    {
        public abstract bool IsReceivedAllField();
    }

    public class Resp
    {
        public int status;

        public string ToJson()
        {
            // Serializes the runtime object, so public fields of subclasses appear beside status.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class RuntimeException : Exception
    {
        public Error error;

        public RuntimeException(string message, Error error) : base(message)
        {
            this.error = error;
        }
    }
}
