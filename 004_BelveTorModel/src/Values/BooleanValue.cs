/*
 * Holds a boolean setting as an actual and a pending copy, both starting at the dictionary
 * object's default. Binary input is a 4-byte integer, and text input is the word TRUE in any
 * letter case. Output is the pending value as the text True or False. Synchronisation assigns one
 * copy to the other through the setters, so their change notifications fire.
 */
using System;
using System.IO;
using System.Reflection;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
	public class BooleanValue : DataValue
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		readonly BooleanObject _BooleanObject;

		bool _ActualValue;

		bool _PendingValue;

		public BooleanValue(bool isLocked, BooleanObject booleanObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) 
			: base(isLocked, booleanObject, instanceIndex, instanceLifeTimeID, transformSettings)
		{
			if (booleanObject == null)
				throw new ArgumentNullException("booleanObject");

			_BooleanObject = booleanObject;
			_ActualValue = _BooleanObject.DefaultValue;
			_PendingValue = _BooleanObject.DefaultValue;
		}

		public Boolean DefaulValue
		{
			get
			{
				return _BooleanObject.DefaultValue;
			}
		}

		public bool ActualValue
		{
			get
			{
				return _ActualValue;
			}
			private set
			{
				// Also notifies when the value is unchanged but the base reports the data as
				// invalid. A value that repeats after invalid data still reaches listeners.
				if ((_ActualValue != value) || (!IsDataValid))
				{
					_ActualValue = value;
					FirePropertyChanged("ActualValue");
				}
			}
		}

		/// <summary>
		/// Public route into the private setter, with the same notification rules.
		/// </summary>
		public void InjectActualValue(bool newValue)
		{
			ActualValue = newValue;
		}


		public bool PendingValue
		{
			get
			{
				return _PendingValue;
			}
			set
			{
				if (_PendingValue != value)
				{
					_PendingValue = value;
					FirePropertyChanged("PendingValue");
				}
			}
		}

		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
		{
			if (isBinary)
			{
				// Any length other than 4 throws before reading. Any nonzero integer, such as 2 or
				// -1, becomes true.
				if (streamLengthBytes != 4)
				{
					throw new Exception("Wrong streamLengthBytes for BooleanValue");
				}

				int objReply = streamReader.ReadInt32();

				ActualValue = (objReply == 0) ? false : true;

				Log.DebugFormat("Binary Boolean: {0}", ActualValue);

				return true;
			}
			else
			{
				// Each byte becomes one char. "true", "True" and "TRUE" give true; anything else,
				// including an empty stream or "1", gives false.
				string valueStr = "";

				if (streamLengthBytes > 0)
				{
					for (int i = 0; i < streamLengthBytes; i++)
					{
						valueStr += (Convert.ToChar(streamReader.ReadByte())).ToString();
					}
				}

				if (valueStr.ToUpper() == "TRUE")
				{
					ActualValue = true;
				}
				else
				{
					ActualValue = false;
				}

				Log.DebugFormat("Text Boolean: {0}", ActualValue);

				return true;
			}
		}

		public override bool OnGetValueToStream(BinaryWriter streamWriter)
		{
			// bool.ToString gives "True" or "False", which is written as raw chars with no length
			// prefix.
			char[] outValue = this.PendingValue.ToString().ToCharArray();

			streamWriter.Write(outValue);

			return true;
		}

		public override void ForceNotificationActualValue()
		{
			FirePropertyChanged("ActualValue");
		}

		protected override void OnSynchPendingToActual()
		{
			PendingValue = ActualValue;
		}

		protected override void OnSynchActualToPending()
		{
			ActualValue = PendingValue;
		}

		public override string ToString()
		{
			return (ActualValue) ? "True" : "False";
		}
	}
}
