/*
 * Renames a player. The new name is checked against the default nickname, allowed characters,
 * length and the current name, and the fee is charged before the name changes. The first change
 * away from the default nickname is free, and later changes cost the "nicknameCash" value from the
 * dynamic data store. makeResp saves the user store and returns the new name and the combined
 * cash.
 */
using Newtonsoft.Json;
using Server.SQL;
using Server.System;
using System.Text.RegularExpressions;

namespace Server.Service
{
    public class NicknameChange : AbstractService
    {
        /// <summary>
        /// Filled by Requst, which must run before Process.
        /// </summary>
        private NicknameChangeReq req;
        private void SaveSQL()
        {
            Statics.userSQL.SaveChanges();
        }
        public override string Process()
        {
            User user = Statics.userSQL.SelectUuid(req.uuid);

            string newNickname = req.newNickname;

            // 한글, 영어, 숫자, 공백 기능 (2~16자) 특수문자는 제외
            string regularExpression = @"^[가-힣a-zA-Z0-9\s]*$";
            string defaultNick = Statics.dynamicDataSQL.SelectName("defaultNick").value;
            // The default nickname can never be chosen, because it is what marks a user who has
            // not yet paid for a name.
            if (newNickname == defaultNick)
            {
                throw new RuntimeException("Duplicate nickname", Error.errordata);
            }

            // 특수문자 체크 및 길이 제한 확인, 현재 닉네임과 변경하려는 닉네임이 동일한지 체크
            if (!(Regex.IsMatch(newNickname, regularExpression) && newNickname.Length >= 2 && newNickname.Length <= 16) || user.nickname == newNickname)
            {
                // Reached for any character outside Hangul syllables, ASCII letters, digits and
                // whitespace, for a length outside 2 to 16 UTF-16 characters, or for a name equal
                // to the current one. An empty string matches the pattern but fails the length
                // check.
                throw new RuntimeException("Nickname not allowed", Error.errordata);
            }

            int cash;
            // The fee is decided from the name the user still has, so leaving the default nickname
            // costs 0.
            if (user.nickname == defaultNick)
                cash = 0;
            else
                cash = int.Parse(Statics.dynamicDataSQL.SelectName("nicknameCash").value);

            // When buyCash returns false, the request fails before the nickname is assigned.
            if (!user.buyCash(cash))
            {
                throw new RuntimeException("Cache shortage", Error.nogold);
            }

            // 모든 검사를 통과한 경우에만 닉네임 변경
            user.nickname = newNickname;

            return makeResp(user);
        }
        public override Protocol ProtocolValue() => Protocol.NicknameChange;
        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<NicknameChangeReq>(json)!;
            return req;
        }
        private string makeResp(User user)
        {
            // Saving here persists both the new nickname and any cash taken by buyCash in one save
            // of the user store.
            SaveSQL();

            NicknameChangeResp resp = new NicknameChangeResp();
            resp.status = (int)Error.success;
            resp.nickname = user.nickname;
            // The client gets the free and paid balances added together.
            resp.cash = (ulong)(user.free_cash + user.pay_cash);

            return resp.ToJson();
        }
    }
    #region Json
    public class NicknameChangeReq : Req
    {
        public string uuid;
        public string newNickname;

        public override bool IsReceivedAllField()
        {
            // Only an empty uuid is rejected here; a null uuid passes this check.
            if (uuid == "") return false;

            return true;
        }
    }
    public class NicknameChangeResp : Resp
    {
        public string nickname;
        public ulong cash;
    }
    #endregion
}
