/*
 * Holds a byte-list value as two lists, an actual value received from a stream and a pending value
 * that callers edit, and raises property-change notifications when either changes. The two lists
 * are never replaced: every update clears and refills them, so references handed out by the
 * getters stay live. Incoming data enters through OnSetValueFromStream into the actual list,
 * optionally followed by a block of limit rules. Outgoing data is written from the pending list in
 * a braced, length-prefixed text frame. The base class drives the two synch overrides that copy
 * one list into the other, and calls SpecialWriteFinishedHandling, which runs a one-shot handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Serializers;
using log4net;

namespace BelveTor.Model.Values {
    public class ByteArrayValue : DataValue {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // 'reEnter' is added because a Notification 'PendingValue' CAN cause a 'PendingValue' modifications that is a problem
        private readonly ByteArrayObject _ByteArrayObject;
        private int reEnter;
        /// <summary>
        /// Set by SetPending when the pending bytes differ from the actual bytes, and cleared when
        /// actual is committed from pending; while true, OnSynchPendingToActual leaves the pending
        /// edits alone.
        /// </summary>
        public bool truePending;

        public ByteArrayValue(bool isLocked, ByteArrayObject byteArrayObject, uint instanceIndex, ushort instanceLifeTimeID, BelveTor.Model.Common.TransformSettings transformSettings) :
            base(isLocked, byteArrayObject, instanceIndex, instanceLifeTimeID, transformSettings) {
            // The check runs after the base constructor has already received the argument, so a
            // null still reaches the base before this throws.
            if (byteArrayObject == null) {
                throw new ArgumentNullException("byteArrayObject");
            }

            _ByteArrayObject = byteArrayObject;
            // With these bounds and the default rules, WithinCharactersLimits accepts any count
            // from 0 up to uint.MaxValue.
            _Limits.MinCharacterCount = 0;
            _Limits.MaxCharacterCount = uint.MaxValue;

            _ActualValue = new System.Collections.Generic.List<byte>();
            _PendingValue = new System.Collections.Generic.List<byte>();
            truePending = false;
        }

        public System.Collections.Generic.List<byte> ActualValue {
            // Returns the live list, so a caller that mutates it directly bypasses the change
            // notification.
            get { return _ActualValue; }
            private set {
                // Passing the same instance is caught here, because SequenceEqual reports it
                // equal, so ValueClone never clears a list that is also its source.
                if (!ValueEquals(_ActualValue, value)) {
                    ValueClone(_ActualValue, value);
                    FirePropertyChanged("ActualValue");
                }
            }
        }


        public System.Collections.Generic.List<byte> PendingValue {
            get {
                return _PendingValue;
            }
            set {
                reEnter += 1;
                var locked = IsLocked;
                // The count is checked against the inclusive character limits before any copy, so
                // an out-of-range value leaves the pending list unchanged; a null value throws on
                // Count.
                if (!WithinCharactersLimits((uint)value.Count)) {
                    Log.ErrorFormat("Value out of limits for {0}, trying to set: {1}", TextID, value);
                    throw new ArgumentOutOfRangeException("PendingValue");
                }

                // Notification fires only on a real content change; assigning equal bytes is
                // silent.
                if (!ValueEquals(_PendingValue, value)) {
                    ValueClone(_PendingValue, value);
                    FirePropertyChanged("PendingValue");
                }

                reEnter = 0;
            }
        }

        /// <summary>
        /// Copies actual into pending only when there are no outstanding edits. Going through the
        /// PendingValue setter means the limits apply and can throw.
        /// </summary>
        protected override void OnSynchPendingToActual() {
            if (truePending == false) {
                PendingValue = ActualValue;
                // Set explicitly because the PendingValue setter does not recompute this flag.
                IsPendingDiffFromActual = false;
            }
        }

        /// <summary>
        /// Commits the pending bytes as the new actual value and ends the outstanding-edit state.
        /// </summary>
        protected override void OnSynchActualToPending() {
            ActualValue = PendingValue;
            truePending = false;
        }

        public static bool ValueEquals(System.Collections.Generic.List<byte> first, System.Collections.Generic.List<byte> second) {
            // Two nulls compare as unequal, not equal.
            if (first == null || second == null) {
                return false;
            }

            return first.SequenceEqual(second);
        }

        private bool ValueEquals2(System.Collections.Generic.List<byte> first, System.Collections.Generic.List<byte> second) {
            if (first == null || second == null) {
                return false;
            }

            if (first.Count != second.Count) {
                return false;
            }

            int differences = 0;
            for (int i = 0; i < first.Count; ++i) {
                if (first[i] != second[i]) {
                    ++differences;
                }
            }

            if (differences > 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false and leaves target untouched when either list is null; otherwise target
        /// ends as an element-by-element copy of source.
        /// </summary>
        private bool ValueClone(System.Collections.Generic.List<byte> target, System.Collections.Generic.List<byte> source) {
            if ((target == null) || (source == null)) {
                return false;
            }

            target.Clear();
            foreach (byte _byte in source) {
                target.Add(_byte);
            }

            return true;
        }

        // temporary set pending value API
        public bool SetPending(System.Collections.Generic.List<byte> source) {
            // Unlike the PendingValue setter, this skips the limit check and raises no
            // PendingValue notification, only IsPendingDiffFromActual.
            if (source == null) {
                return false;
            }

            bool ok = ValueClone(_PendingValue, source);
            IsPendingDiffFromActual = !ValueEquals(_PendingValue, _ActualValue);

            // Example: actual is {1,2} and SetPending({1,3}) is called, so the flag and
            // truePending become true and a following OnSynchPendingToActual keeps {1,3}.
            // SetPending({1,2}) would clear both.
            truePending = IsPendingDiffFromActual;
            return ok;
        }


        public bool IsPendingDiffFromActual {
            get { return _IsPendingDiffFromActual; }
            private set {
                // Notifies on every assignment, even when the value is unchanged.
                _IsPendingDiffFromActual = value;
                FirePropertyChanged("IsPendingDiffFromActual");
            }
        }

        public Rules Limits {
            get {
                return _Limits;
            }

            private set {
                // Copied field by field into the backing struct, then one Limits notification is
                // raised.
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.MinListCount = value.MinListCount;
                _Limits.MaxListCount = value.MaxListCount;
                _Limits.MinCharacterCount = value.MinCharacterCount;
                _Limits.MaxCharacterCount = value.MaxCharacterCount;
                FirePropertyChanged("Limits");
            }
        }

        public bool WithinCharactersLimits(uint candidateCount) {
            // Both bounds are inclusive. With an all-zero Rules, only a count of 0 passes.
            if (candidateCount > _Limits.MaxCharacterCount) {
                return false;
            }

            if (candidateCount < _Limits.MinCharacterCount) {
                return false;
            }

            return true;
        }

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary) {
            if (isBinary) {
                // The binary layout is a 4-byte length, that many payload bytes and, if HasLimits,
                // a 20-byte rules block.
                uint bufferLength = streamReader.ReadUInt32();

                if (streamLengthBytes < (4 + bufferLength)) {
                    throw new Exception("Not enough streamLengthBytes for ByteArrayValue");
                }

                bool different = false;
                // Saved just after the length so the comparison pass can be rewound and the
                // payload reread for copying.
                long position = streamReader.BaseStream.Position;
                // A length mismatch marks the data as different without reading, so the rewind
                // below is harmless in that case.
                if (_ActualValue.Count != bufferLength) {
                    different = true;
                } else {
                    for (int i = 0; i < bufferLength; ++i) {
                        if (streamReader.ReadByte() != _ActualValue[i]) {
                            different = true;
                            break;
                        }
                    }
                }

                // An identical buffer skips the copy but still reads any rules that follow the
                // payload in the stream.
                if (different == false) {
                    // On this path the comparison loop has already consumed every payload byte, so
                    // the stream sits at the rules block.
                    FirePropertyChanged("SameValue");
                } else {
                    streamReader.BaseStream.Position = position;
                    _ActualValue.Clear();
                    for (int i = 0; i < bufferLength; ++i) {
                        _ActualValue.Add(streamReader.ReadByte());
                    }

                    FirePropertyChanged("ActualValue");
                }

                // Limits
                if (HasLimits) {
                    Rules rules = new Rules(true);
                    ushort myCurrentSize = rules.Size;
                    // Only the default size of 20 is accepted: 2 + 2 + 4 × 4 bytes for the six
                    // fields read here. Any other value throws before the rest is read.
                    rules.Size = (ushort)streamReader.ReadInt16();
                    if (myCurrentSize != rules.Size) {
                        throw new Exception(string.Format("Rules size mismatch, mine:{0}, theirs:{1}", myCurrentSize, rules.Size));
                    }

                    rules.Version = (ushort)streamReader.ReadInt16();
                    rules.MinListCount = streamReader.ReadUInt32();
                    rules.MaxListCount = streamReader.ReadUInt32();
                    rules.MinCharacterCount = streamReader.ReadUInt32();
                    rules.MaxCharacterCount = streamReader.ReadUInt32();

                    // The new rules replace the current limits. Existing actual bytes are not
                    // rechecked against them.
                    Limits = rules;
                }

                return true;
            } else {
                // Non-binary input has no length prefix or rules: every one of streamLengthBytes
                // bytes becomes the actual value, and the notification fires even if the bytes are
                // unchanged.
                _ActualValue.Clear();
                for (int i = 0; i < streamLengthBytes; ++i) {
                    _ActualValue.Add(streamReader.ReadByte());
                }

                FirePropertyChanged("ActualValue");
                return true;
            }
        }

        public struct Rules {
            public ushort Size;
            public ushort Version;
            public uint MinListCount;
            public uint MaxListCount;
            public uint MinCharacterCount;
            public uint MaxCharacterCount;


            // Used when legacy sends CharacterArrays without "Rules" data
            // Added to solve backwards compatibility
            public Rules(bool useDefaults) {
                if (useDefaults) {
                    // 20 equals the byte count of the serialized rules block checked in
                    // OnSetValueFromStream.
                    Size = 20;
                    Version = 1;
                    MinListCount = 0;
                    MaxListCount = uint.MaxValue;
                    MinCharacterCount = 0;
                    MaxCharacterCount = uint.MaxValue;
                } else {
                    // All-zero rules make MaxCharacterCount 0, so WithinCharactersLimits would
                    // reject any non-empty value.
                    Size = 0;
                    Version = 0;
                    MinListCount = 0;
                    MaxListCount = 0;
                    MinCharacterCount = 0;
                    MaxCharacterCount = 0;
                }
            }

            public Rules(ushort size, ushort version, uint minListCount, uint maxListCount, uint minCharacterCount, uint maxCharacterCount) {
                Size = size;
                Version = version;
                MinListCount = minListCount;
                MaxListCount = maxListCount;
                MinCharacterCount = minCharacterCount;
                MaxCharacterCount = maxCharacterCount;
            }

            public Rules(ByteArrayValue.Rules rules) {
                Size = rules.Size;
                Version = rules.Version;
                MinListCount = rules.MinListCount;
                MaxListCount = rules.MaxListCount;
                MinCharacterCount = rules.MinCharacterCount;
                MaxCharacterCount = rules.MaxCharacterCount;
            }
        }

        private Rules _Limits = new Rules(true);

        public override bool OnGetValueToStream(BinaryWriter streamWriter) {
            // Must send for v4.2.0.6: {......length:PayLoad}
            string left = string.Format("{0}{1:D7}{2}", '{', _PendingValue.Count, ':');
            string right = "}";
            streamWriter.Write(System.Text.Encoding.ASCII.GetBytes(left));
            // The pending list is written, not the actual one.
            streamWriter.Write(_PendingValue.ToArray());
            streamWriter.Write(System.Text.Encoding.ASCII.GetBytes(right));
            return true;
        }

        // ForceNotificationEmptyValue
        public override void ForceNotificationEmptyValue() {
            // Raises the notification without changing either list.
            FirePropertyChanged("EmptyValue");
        }

        private readonly System.Collections.Generic.List<byte> _ActualValue = new System.Collections.Generic.List<byte>();
        private readonly System.Collections.Generic.List<byte> _PendingValue = new System.Collections.Generic.List<byte>();


        private bool _IsPendingDiffFromActual;

        public override string ToString() {
            return BaseSerializer.FriendlyBufferOutput(ActualValue.ToArray(), ActualValue.Count);
        }

        public static string ToText(byte[] bynary_data, bool isUnicode = false) {
            string returnVal = "";
            // With isUnicode, only the first byte of each two-byte pair is examined and the second
            // is skipped.
            int step = isUnicode == true ? 2 : 1;

            if (bynary_data != null) {
                for (int i = 0; i < bynary_data.Length;) {
                    byte ch = bynary_data[i];
                    // Printable ASCII is copied and a backslash is doubled; anything else becomes
                    // an escape. Example: bytes 0x41, 0x5C, 0x0A give A\\\x0A.
                    if (ch >= 0x20 && ch <= 0x7E) {
                        if (ch == '\\') {
                            returnVal += "\\";
                        }
                        returnVal += Convert.ToChar(ch);
                    } else {
                        returnVal = returnVal + "\\x" + ch.ToString("X2");
                    }
                    i = i + step;
                }
                return returnVal;
            } else {
                return "—";
            }
        }

        public interface Handler {
            void Handle();
        }

        private Handler _SpecialWriteFinishedHandler;

        public bool RegisterSpecialWriteFinishedHandler(Handler arg) {
            // A second non-null handler is refused while one is pending, with a debugger break if
            // one is attached. Passing null always succeeds and clears the slot.
            if ((arg != null) && (_SpecialWriteFinishedHandler != null)) {
                if (System.Diagnostics.Debugger.IsAttached) {
                    System.Diagnostics.Debugger.Break();
                }
                return false;
            }

            _SpecialWriteFinishedHandler = arg;
            return true;
        }

        protected override void SpecialWriteFinishedHandling() {
            if (_SpecialWriteFinishedHandler == null) {
                return;
            }
            // The handler runs once and is then cleared. If Handle throws, the clearing line is
            // not reached and the handler stays registered.
            _SpecialWriteFinishedHandler.Handle();
            _SpecialWriteFinishedHandler = null;
        }
    }
}
