/*
 * Answers a gacha purchase request with a bare success status; the request is parsed from JSON and
 * accepts any set of fields, and Process neither reads it nor touches stored data.
 */
using NLog;
using Server.Manager;
using Server.SQL;
using Server.System;

namespace Server.Service
{
    public class BuyShopGacha : AbstractService
    {
        BuyShopGachaReq req;
        public override string Process()
        {
            return makeResp();
        }
        public override Protocol ProtocolValue() => Protocol.BuyShopGacha;
        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<BuyShopGachaReq>(json);
            return req;
        }
        private string makeResp()
        {
            BuyShopGachaResp response = new BuyShopGachaResp();
            response.status = (int)Error.success;
            return response.ToJson();
        }

    }

    public class BuyShopGachaReq : Req
    {
        /// <summary>
        /// Every request passes this check, including one that carries no fields at all.
        /// </summary>
        public override bool IsReceivedAllField()
        {

            return true;
        }
    }
    public class BuyShopGachaResp : Resp
    {
    }
}
