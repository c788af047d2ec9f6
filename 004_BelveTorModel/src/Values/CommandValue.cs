using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A method of the sensor. Its arguments are values of their own (made from the method's
    /// sub-objects); ExecuteCommandOnServer sends the method with the arguments' pending values,
    /// each written after a space.
    /// </summary>
    public class CommandValue : DataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CommandValue(bool isLocked, CommandObject commandObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings, IEnumerable<DataValue> parameters)
            : base(isLocked, commandObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (commandObject == null)
            {
                throw new ArgumentNullException("commandObject");
            }

            foreach (DataValue parameter in parameters)
            {
                _Parameters.Add(parameter);
            }
        }

        public override void Dispose()
        {
            foreach (DataValue parameter in _Parameters)
            {
                parameter.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// The argument with the given text ID; null when the method has none.
        /// </summary>
        public DataValue GetParam(string textID)
        {
            return _Parameters.Find(p => p.TextID == textID);
        }

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            // A method keeps no value; the reply of an execute is only logged.
            Log.DebugFormat("{0} result: {1}", TextID, Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes)));
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            foreach (DataValue parameter in _Parameters)
            {
                streamWriter.Write(' ');
                if (!parameter.OnGetValueToStream(streamWriter))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnSynchPendingToActual()
        {
        }

        protected override void OnSynchActualToPending()
        {
        }

        public override string ToString()
        {
            return TextID;
        }

        private readonly List<DataValue> _Parameters = new List<DataValue>();
    }
}
