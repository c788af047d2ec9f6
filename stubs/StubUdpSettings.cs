// Stand-in for the sensor's UDP requests on the discovery port (19995) other than discovery
// itself: "iVu+SETI" (change name and network settings) and "iVu+LGIN" (user login). Both are the
// tag, a 32-bit packet ID, then ASCII fields "Key=Value" joined by commas and ended by a zero
// byte, addressed to the sensor by its MAC. The login's answer goes back in the next discovery
// reply; settings applied show in every reply after.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.UserProfiles;

namespace BelveTor.Stubs
{
    public partial class SensorStub
    {
        /// <summary>The answer to the last UDP login, sent once with the next discovery reply; -1 when none is due.</summary>
        private int _UdpLoginResponse = -1;
        private uint _UdpLoginRequestId;
        private uint _UdpLoginToken;

        /// <summary>
        /// Applies a settings change or answers a login addressed to this sensor's MAC; other
        /// packets are ignored.
        /// </summary>
        private void AnswerUdpRequest(byte[] buffer, int count)
        {
            if (count < 12)
                return;
            string tag = Encoding.ASCII.GetString(buffer, 0, 8);
            Dictionary<string, string> fields = ReadFields(buffer, 12, count - 12);

            string mac;
            if (!fields.TryGetValue("MAC", out mac) || !string.Equals(mac, MACAddress, StringComparison.OrdinalIgnoreCase))
                return;

            lock (this)
            {
                if (tag == "iVu+SETI")
                    ApplySettings(fields);
                else if (tag == "iVu+LGIN")
                    Login(fields);
            }
        }

        /// <summary>
        /// With security enabled, a change is applied only with the token of a granted login.
        /// The stand-in keeps listening where it was started: a new IP address is only reported.
        /// An address or mask that would take its replies off loopback (127.0.0.0/8) is skipped.
        /// </summary>
        private void ApplySettings(Dictionary<string, string> fields)
        {
            string token;
            if (IsLoginRequired && !(fields.TryGetValue("BLgnTkn", out token) && token == LoginToken.ToString()))
                return;

            string value;
            if (fields.TryGetValue("Name", out value))
                Name = value;
            IPAddress mask;
            if (fields.TryGetValue("NetMask", out value) && IPAddress.TryParse(value, out mask) && mask.GetAddressBytes()[0] == 255)
                SubNetMask = value;
            if (fields.TryGetValue("Gateway", out value))
                Gateway = value;
            IPAddress address;
            if (fields.TryGetValue("IP", out value) && IPAddress.TryParse(value, out address) && address.GetAddressBytes()[0] == 127)
                Address = address;
        }

        /// <summary>
        /// The password comes as the client's hash of it, in ASCII; the answer is the login reply
        /// type the maintenance channel uses, with the token on success.
        /// </summary>
        private void Login(Dictionary<string, string> fields)
        {
            string user, hash, requestId, password;
            fields.TryGetValue("BLgnUrN", out user);
            fields.TryGetValue("BLgnPsd", out hash);
            fields.TryGetValue("BLgnReqId", out requestId);

            uint id;
            _UdpLoginRequestId = uint.TryParse(requestId, out id) ? id : 0;
            _UdpLoginToken = 0;
            if (user == null || !Users.TryGetValue(user, out password))
                _UdpLoginResponse = (int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND;
            else if (Encoding.ASCII.GetString(UserProfile.CalculateMd5HashHex(password)) != hash)
                _UdpLoginResponse = (int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD;
            else
            {
                _UdpLoginResponse = (int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS;
                _UdpLoginToken = LoginToken;
            }
        }

        /// <summary>The fields of the due login answer, for the next discovery reply only.</summary>
        private string[] LoginAnswerFields()
        {
            lock (this)
            {
                if (_UdpLoginResponse < 0)
                    return new string[0];
                int response = _UdpLoginResponse;
                _UdpLoginResponse = -1;
                return new[] { "BLgnReqId=" + _UdpLoginRequestId, "BLgnRsp=" + response, "BLgnTkn=" + _UdpLoginToken };
            }
        }

        private static Dictionary<string, string> ReadFields(byte[] buffer, int offset, int count)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string text = Encoding.ASCII.GetString(buffer, offset, count);
            int end = text.IndexOf('\0');
            if (end >= 0)
                text = text.Substring(0, end);
            foreach (string field in text.Split(','))
            {
                int eq = field.IndexOf('=');
                if (eq > 0)
                    fields[field.Substring(0, eq)] = field.Substring(eq + 1);
            }
            return fields;
        }
    }
}
