/*
 * Sends the client a data payload only when its version differs from the server's. A matching
 * version gets an empty data string, and any other version gets ProtocolProcessor.cryptoData.
 * Every response carries the server's version.
 */
using NLog;
using Server.System;

namespace Server.Service
{
    public class Downlode : AbstractService
    {
        DownlodeReq req;

        public override string Process()
        {
            if (req.version == ProtocolProcessor.version)
                return makeResp("");

            return makeResp(ProtocolProcessor.cryptoData);
          
        }
        public override Protocol ProtocolValue() => Protocol.Downlode;
        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<DownlodeReq>(json);
            return req;
        }
        private string makeResp(string data)
        {
            DownlodeResp response = new DownlodeResp();
            response.data = data;
            response.version = ProtocolProcessor.version;
            response.status = (int)Error.success;
            return response.ToJson();
        }
    }
    public class DownlodeReq : Req
    {
        public string version;
        public override bool IsReceivedAllField()
        {

            // No field is required for this request.
            return true;
        }
    }
    public class DownlodeResp : Resp
    {
        public string data;
        public string version;
    }
}
