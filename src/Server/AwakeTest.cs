/*
 * Answers the test protocol with a fixed reply. Requst parses the JSON body into the request
 * object, and Process then builds a response that carries only the success status and returns it
 * as JSON.
 */
using Newtonsoft.Json;
using Server.System;

namespace Server.Service
{
    public class AwakeTest : AbstractService
    {
        private AwakeTestReq req;
        public override string Process()
        {
            return makeResp();
        }
        public override Protocol ProtocolValue() => Protocol.Test;
        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<AwakeTestReq>(json)!;
            return req;
        }
        private string makeResp()
        {
            AwakeTestResp resp = new AwakeTestResp();
            resp.status = (int)Error.success;

            return resp.ToJson();
        }
    }
    #region Json
    public class AwakeTestReq : Req
    {
        /// <summary>
        /// Accepts every request, since this type declares no fields of its own to check.
        /// </summary>
        public override bool IsReceivedAllField()
        {
            return true;
        }
    }
    public class AwakeTestResp : Resp
    {
    }
    #endregion
}
