/*
 * Provides helpers shared by the per-object-type serializers. They format a byte buffer as hex
 * rows, split a parenthesised, colon-separated parameter list, and write the input and output of
 * one serialize or deserialize step to a separate data logger.
 */
#region Using Directives

using System;
using BelveTor.Model.Dictionary;
using log4net;
using System.Reflection;

#endregion

namespace BelveTor.Model.Serializers
{
    public class BaseSerializer
    {
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly static ILog DataLog = LogManager.GetLogger("TheDataLogger");

        #region Private Fields

        private ObjectType _objectType;
        private String _name;

        #endregion

        #region Construction and Finalization

        /// <summary>
        /// Enum.GetName returns null for a value with no named member, and that null then appears
        /// as an empty name in the debug message.
        /// </summary>
        public BaseSerializer(ObjectType objectType)
        {
            _objectType = objectType;
            _name = Enum.GetName(typeof(ObjectType), _objectType);
            Log.DebugFormat("New {0} serializer...", _name);
        }

        #endregion

        /// <summary>
        /// Formats the first count bytes as rows of 16 hex pairs, each row led by its 4-digit hex
        /// offset; the \x and \n are literal backslash text because the strings are verbatim. For
        /// count 20: row \x0000 holds 16 bytes, then \n\x0010 holds 4. count must not exceed
        /// buf.Length.
        /// </summary>
        public static String FriendlyBufferOutput(byte[] buf, Int32 count)
        {
            String hexLine = String.Format(@"\x{0:X4}: ", 0);
            String result = "";
            for (int i = 0; i < count; i++)
            {
                hexLine += String.Format("{0:X2} ", buf[i]);
                if ((i + 1) % 16 == 0)
                {
                    result += hexLine;
                    hexLine = String.Format(@"\n\x{0:X4}: ", i + 1);
                }
            }
            result += hexLine;

            return result;
        }

        /// <summary>
        /// Example: "(a:b:c)" returns ["a","b","c"]. Trim strips every leading and trailing
        /// parenthesis, not only one. An empty string throws IndexOutOfRangeException at the
        /// first-character check, and input lacking either outer parenthesis is logged and returns
        /// null.
        /// </summary>
        public static String[] ParseSetNotationParameters(String parameters)
        {
            // Enumeration strings should be in the following format
            // (value1[:value2[...]])
            if (parameters.ToCharArray()[0] != '(' || parameters.ToCharArray()[parameters.Length - 1] != ')')
            {
                Log.ErrorFormat("Invalid parameter string: {0}", parameters);
                return null;
            }

            // Split at colon that separates parameters
            var param = parameters.Trim(new char[] { '(', ')' }).Split(new char[] { ':' });
            if (param.Length == 0) //no parameters
            {
                Log.Error("No parameters found");
                return null;
            }

            return param;
        }

        #region Protected Methods

        /// <summary>
        /// Does nothing unless the data logger has debug enabled, so the hex text is built only
        /// when it will be written. Deserializing logs the buffer before the value, serializing the
        /// value before the buffer.
        /// </summary>
        protected static void Dump(ObjectType objectType, String value, byte[] buf, int count, bool deserializing)
        {
            if (DataLog.IsDebugEnabled)
            {
                if (deserializing)
                {
                    DataLog.DebugFormat("{0} Deserializer", Enum.GetName(typeof(ObjectType), objectType));
                    DataLog.Debug("Input buffer:");
                    DataLog.Debug(FriendlyBufferOutput(buf, count));
                    DataLog.DebugFormat("Output value: {0}", value);
                }
                else
                {
                    DataLog.DebugFormat("{0} Serializer", Enum.GetName(typeof(ObjectType), objectType));
                    DataLog.DebugFormat("Input value: {0}", value);
                    DataLog.Debug("Output buffer:");
                    DataLog.Debug(FriendlyBufferOutput(buf, count));
                }
            }
        }

        #endregion
    }
}
