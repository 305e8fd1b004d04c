/*
 * Answers the use-item protocol: Requst parses the JSON body into the request object, and Process
 * returns a response that carries only the success status.
 */
using Newtonsoft.Json;
using Server.System;

namespace Server.Service
{
    public class UseItem : AbstractService
    {
        private UseItemReq req; 
        public override string Process()
        {
            return makeResp();
        }
        public override Protocol ProtocolValue() => Protocol.UseItem;
        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<UseItemReq>(json)!;
            return req;
        }
        private string makeResp()
        {
            UseItemResp resp = new UseItemResp();
            resp.status = (int)Error.success;

            return resp.ToJson();
        }
    }
    #region Json
    public class UseItemReq : Req
    {
        /// <summary>
        /// Accepts every request, since this type declares no fields of its own to check.
        /// </summary>
        public override bool IsReceivedAllField()
        {
            return true;
        }
    }
    public class UseItemResp : Resp
    {
    }
    #endregion
}
