// Stand-in for the multifamily web API (v2) at Settings.BaseURL: staff accounts (multifamily/staff
// routes). Verification codes go out by "SMS" (the outbox, printed by the console host); a code
// turns into a one-time verification_token for sign-up, password reset and phone change.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class Server
    {
        readonly Dictionary<string, (string Code, DateTime Expires)> _codes = new Dictionary<string, (string, DateTime)>();
        readonly Dictionary<string, (string Phone, DateTime Expires)> _tokens = new Dictionary<string, (string, DateTime)>();

        const string S = "multifamily/staff";

        void MapAccount()
        {
            Map("GET", S, r => AccountJson(r.Me, null));
            Map("POST", S + "/session", SignIn, auth: false);
            Map("DELETE", S + "/session", r => { _sessions.Remove(r.ApiKey); return null; });
            Map("POST", S + "/verification_code", SendCode, auth: false);
            Map("POST", S + "/verification_token", MakeToken, auth: false);
            Map("POST", S, Register, auth: false);
            Map("POST", S + "/password_reset", ResetPassword, auth: false);
            Map("DELETE", S + "/signout", Withdraw);
            Map("PUT", S, r => { r.Me.Name = r.Str("name"); r.Me.Updated = Now; return AccountJson(r.Me, null); });
            Map("PUT", S + "/password", ChangePassword);
            Map("PUT", S + "/phone_number", ChangePhone);
        }

        Account ByPhone(string phone) => _accounts.Values.FirstOrDefault(a => a.Phone == phone);

        JToken SignIn(Req r)
        {
            var phone = r.Str("phone_number");
            var password = r.Str("password");
            var account = ByPhone(phone) ?? throw new ApiError(404, "no staff with this phone number");
            if (account.Password != password) throw new ApiError(401, "wrong password");
            var key = NewId() + NewId();
            _sessions[key] = account.Id;
            return AccountJson(account, key);
        }

        /// <summary>need_signedup true: the number must belong to a staff account (password reset);
        /// false: it must not yet (sign-up, phone change). Either mismatch is 422.</summary>
        JToken SendCode(Req r)
        {
            var phone = r.Str("phone_number");
            var exists = ByPhone(phone) != null;
            if (r.Bool("need_signedup") && !exists) throw new ApiError(422, "the phone number is not signed up");
            if (!r.Bool("need_signedup") && exists) throw new ApiError(422, "the phone number is already signed up");
            var expires = ParseTime(r.Str("expired_at", false) ?? "") ?? Now.AddMinutes(3);
            var code = Digits(6);
            _codes[phone] = (code, expires);
            SendSms(phone, $"[verification code] {code}");
            return new JObject { ["phone_number"] = phone, ["expired_at"] = Iso(expires) };
        }

        JToken MakeToken(Req r)
        {
            var phone = r.Str("phone_number");
            var code = r.Str("verification_code");
            if (!_codes.TryGetValue(phone, out var sent) || sent.Code != code || sent.Expires < Now)
                throw new ApiError(422, "invalid or expired verification code");
            _codes.Remove(phone);
            var token = NewId();
            var expires = ParseTime(r.Str("expired_at", false) ?? "") ?? Now.AddMinutes(10);
            _tokens[token] = (phone, expires);
            return new JObject { ["verification_token"] = token, ["phone_number"] = phone, ["expired_at"] = Iso(expires) };
        }

        /// <summary>Spends a verification token, which must have been made for this phone number.</summary>
        void UseToken(string token, string phone)
        {
            if (token == null || !_tokens.TryGetValue(token, out var t) || t.Phone != phone || t.Expires < Now)
                throw new ApiError(422, "invalid or expired verification token");
            _tokens.Remove(token);
        }

        JToken Register(Req r)
        {
            var name = r.Str("name");
            var phone = r.Str("phone_number");
            var password = r.Str("password");
            UseToken(r.Str("verification_token"), phone);
            if (ByPhone(phone) != null) throw new ApiError(409, "the phone number is already signed up");
            var account = new Account { Id = NewId(), Phone = phone, Name = name, Password = password, Created = Now, Updated = Now };
            _accounts[account.Id] = account;
            return AccountJson(account, null);
        }

        JToken ResetPassword(Req r)
        {
            var phone = r.Str("phone_number");
            var password = r.Str("password");
            UseToken(r.Str("verification_token"), phone);
            var account = ByPhone(phone) ?? throw new ApiError(404, "no staff with this phone number");
            account.Password = password;
            account.Updated = Now;
            return null;
        }

        JToken ChangePassword(Req r)
        {
            var next = r.Str("password_new");
            if (r.Me.Password != r.Str("password_old")) throw new ApiError(401, "wrong password");
            r.Me.Password = next;
            r.Me.Updated = Now;
            return null;
        }

        JToken ChangePhone(Req r)
        {
            var phone = r.Str("phone_number");
            UseToken(r.Str("verification_token"), phone);
            if (ByPhone(phone) != null) throw new ApiError(409, "the phone number is already signed up");
            foreach (var p in _perms.Values.Where(p => p.Phone == r.Me.Phone)) { p.Phone = phone; p.Updated = Now; }
            r.Me.Phone = phone;
            r.Me.Updated = Now;
            return AccountJson(r.Me, null);
        }

        /// <summary>Withdrawal: 400 without a password, 401 with a wrong one, 422 while the account is
        /// the only master of a hotel.</summary>
        JToken Withdraw(Req r)
        {
            if (r.Str("password", false) is var password && string.IsNullOrEmpty(password))
                throw new ApiError(400, "password is required");
            if (r.Me.Password != password) throw new ApiError(401, "wrong password");
            var soleMaster = _perms.Values.Where(p => p.Phone == r.Me.Phone && p.Role == "master")
                .Any(p => _perms.Values.Count(o => o.HotelId == p.HotelId && o.Role == "master") == 1);
            if (soleMaster) throw new ApiError(422, "the account is the only master of a property");
            foreach (var p in _perms.Values.Where(p => p.Phone == r.Me.Phone).ToList()) _perms.Remove(p.Id);
            foreach (var key in _sessions.Where(s => s.Value == r.Me.Id).Select(s => s.Key).ToList()) _sessions.Remove(key);
            _accounts.Remove(r.Me.Id);
            return null;
        }
    }
}
