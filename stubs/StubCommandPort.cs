// Stand-in for the sensor's end of the command channel (TCP 38511): ASCII requests "op args\r\n",
// answered "OK\r\n", "OK\r\n{NNNNNNN:data}\r\n" or "ERROR text\r\n". Reads and writes go to the
// values the stand-in keeps; Sensor.Info.ObjectModel is its device dictionary XML.
using System.Net.Sockets;
using System.Text;

namespace BelveTor.Stubs
{
    public class StubCommandPort
    {
        public static readonly string OBJECT_MODEL_ID = "Sensor.Info.ObjectModel";

        // One char per byte both ways, so value bytes pass through unchanged.
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly SensorStub _Sensor;

        public StubCommandPort(SensorStub sensor)
        {
            _Sensor = sensor;
        }

        /// <summary>Answers one request line at a time until the client closes the channel.</summary>
        public void Serve(Socket socket)
        {
            using (NetworkStream stream = new NetworkStream(socket))
            {
                StringBuilder line = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    line.Append((char)b);
                    if (line.Length >= 2 && line[line.Length - 2] == '\r' && line[line.Length - 1] == '\n')
                    {
                        byte[] reply = Latin1.GetBytes(Answer(line.ToString(0, line.Length - 2)));
                        stream.Write(reply, 0, reply.Length);
                        line.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// read ID; write ID VALUE; writebg F:n S:n ID [&lt;i&gt;] VALUE; execute / executebg ...
        /// </summary>
        public string Answer(string request)
        {
            lock (_Sensor.CommandLog)
                _Sensor.CommandLog.Add(request);

            int space = request.IndexOf(' ');
            string op = space < 0 ? request : request.Substring(0, space);
            string args = space < 0 ? "" : request.Substring(space + 1);

            switch (op.ToLowerInvariant())
            {
                case "read":
                case "get":
                    {
                        string id = args.Trim();
                        if (id == OBJECT_MODEL_ID)
                            return Payload(_Sensor.DictionaryXml);
                        string value;
                        lock (_Sensor.Values)
                        {
                            if (!_Sensor.Values.TryGetValue(id, out value))
                                return "ERROR Unknown ID " + id + "\r\n";
                        }
                        return Payload(value);
                    }
                case "write":
                case "writebg":
                    {
                        // The background form carries "F:<frame> S:<sequence> " before the ID.
                        while (args.StartsWith("F:") || args.StartsWith("S:"))
                            args = args.Substring(args.IndexOf(' ') + 1);
                        int end = args.IndexOf(' ');
                        string id = end < 0 ? args : args.Substring(0, end);
                        string value = end < 0 ? "" : args.Substring(end + 1);
                        if (value.StartsWith("<") && value.IndexOf("> ") > 0)
                            value = value.Substring(value.IndexOf("> ") + 2);
                        lock (_Sensor.Values)
                        {
                            if (!_Sensor.Values.ContainsKey(id))
                                return "ERROR Unknown ID " + id + "\r\n";
                            _Sensor.Values[id] = SensorStub.Unwrap(value);
                        }
                        return "OK\r\n";
                    }
                case "execute":
                case "executebg":
                    return _Sensor.Execute(op, args);
                default:
                    return "ERROR Unknown command " + op + "\r\n";
            }
        }

        /// <summary>A reply with data, in the length-prefixed form that may hold any bytes.</summary>
        private static string Payload(string value)
        {
            return string.Format("OK\r\n{{{0:D7}:{1}}}\r\n", Latin1.GetByteCount(value), value);
        }
    }
}
