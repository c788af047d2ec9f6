using log4net;
using System;
using System.Reflection;
using BelveTor.Model.MemoryCore;


namespace BelveTor.Services
{
    public enum CapturedInspectionPoolEventType
    {
        NEW_CAPTURED_INSPECTION_AVAIL_FOR_LOCK
    }

    public class CapturedInspectionPoolEventArgs : EventArgs
    {
        private readonly CapturedInspectionPoolEventType _EventType;

        public CapturedInspectionPoolEventArgs(CapturedInspectionPoolEventType eventType)
        {
            _EventType = eventType;
        }

        public CapturedInspectionPoolEventType EventType
        {
            get { return _EventType; }
        }
    };

    /// <summary>
    /// Maintains a pool of CapturedInspection objects. 
    /// CapturedInspection meomory is allocated once for the lifetime of this object. 
    /// </summary>
    /// <remarks>
    /// Each instance in the pool goes thru various states from when it enters the pool till it goes out of the pool.
    /// RECEIVING : The CapturedInspection has been passed out of the pool of release inspections.
    ///             LiveInspectionCaptureService is using the inspection to capture a live inspection.
    ///             
    /// RECEIVED  : The CapturedInspection has been completely received and has been handed-in to the pool.            
    ///  
    ///  FROZEN   : The currently locked inspection may need to be frozen, for instance while GUI is editing parameters of the frozen inspection. 
    ///             This IS a state of its own because - (i) we don't want any more inspections to be locked till the frozen 
    ///             inspection is unfrozen, even if there are new inspections received. (ii) A frozen inspection can subsequently be locked.
    ///             
    ///  Reference counting : There is no reference counting done for inspection buffers for the locked state. Each of the two consumers - 
    ///   live and temporary update modes are asymmetrical. 
    ///          TempotaryUpdate - when it starts requests an inspection buffer. While this inspection buffer is being 
    ///          processed, temporary update doesn't request for any more inspection buffers. After the 
    ///          modified inspection setup is in effect, it frees up the old inspection. It can very well happen that 
    ///          the old inspection frees up the same buffer. In TempUpdate, LockEntry and FreeEntry are always through, so no need 
    ///          for reference counting. (However if we wanted to introduce a preview update (viz. not changing the setup for regular 
    ///          inspections, but only in camera mode, then reference counting would be required).
    /// </remarks>
    public class CapturedInspectionPool
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly int MAXIMUM_POOL_INSTANCES = 3;

        public enum InstanceStateType
        {
            AVAILABLE,
            RECEIVING,
            RECEIVED,
            LOCKED,
            FROZEN,
            UNLOCKED,
            RELEASING
        };

        public struct PoolInstance
        {
            public CapturedInspection CapturedInspection;
            public InstanceStateType InstanceState;
        };

        public event EventHandler<CapturedInspectionPoolEventArgs> InspectionPoolEvent;

        void FireEvent_InspectionPoolEvent(CapturedInspectionPoolEventType eventType)
        {
            var capturedInspectionPoolEvent = InspectionPoolEvent;
            if (capturedInspectionPoolEvent != null)
            {
                capturedInspectionPoolEvent(this, new CapturedInspectionPoolEventArgs(eventType));
            }
        }

        private readonly PoolInstance[] _PoolInstances = new PoolInstance[MAXIMUM_POOL_INSTANCES];

        private uint _LastLockedFrameNumber;
        private uint _LastReceivedFrameNumber;
        private uint _LastChangeSetIndex;

        private object _AccessLock = new object();

        public CapturedInspectionPool()
        {
            for (int entry = 0; entry < MAXIMUM_POOL_INSTANCES; entry++)
            {
                _PoolInstances[entry].CapturedInspection = new CapturedInspection(entry);
                _PoolInstances[entry].InstanceState = InstanceStateType.AVAILABLE;
            }
        }

        /// <summary>
        /// Resets all entries of this pool. 
        /// </summary>
        public void ResetAllEntries()
        {
            lock (_AccessLock)
            {
                _LastLockedFrameNumber = 0;
                _LastChangeSetIndex = 0;
                _LastReceivedFrameNumber = 0;

                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    _PoolInstances[index].InstanceState = InstanceStateType.AVAILABLE;
                    _PoolInstances[index].CapturedInspection.Reset();
                }
            }
        }

        private bool IsInspectionBeingReceived()
        {
            for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
            {
                if (_PoolInstances[index].InstanceState == InstanceStateType.RECEIVING)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsInspectionBeingReleased()
        {
            for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
            {
                if (_PoolInstances[index].InstanceState == InstanceStateType.RELEASING)
                {
                    return true;
                }
            }

            return false;
        }

        private void UnlockUnwantedInstances()
        {
            for (int poolIndex = 0; poolIndex < MAXIMUM_POOL_INSTANCES; poolIndex++)
            {
                if (_PoolInstances[poolIndex].InstanceState == InstanceStateType.RECEIVED)
                {
                    if (_PoolInstances[poolIndex].CapturedInspection.StandardExportHeader.PayloadInstance < _LastLockedFrameNumber)
                    {
                        _PoolInstances[poolIndex].InstanceState = InstanceStateType.UNLOCKED;
                        continue;
                    }
                    if (_PoolInstances[poolIndex].CapturedInspection.StandardExportHeader.PayloadInstance < _LastReceivedFrameNumber)
                    {
                        _PoolInstances[poolIndex].InstanceState = InstanceStateType.UNLOCKED;
                        continue;
                    }
                    if (_PoolInstances[poolIndex].CapturedInspection.ChangeSetIndex < _LastChangeSetIndex)
                    {
                        _PoolInstances[poolIndex].InstanceState = InstanceStateType.UNLOCKED;
                        continue;
                    }
                }
                else if (_PoolInstances[poolIndex].InstanceState == InstanceStateType.FROZEN)
                {
                    if (_PoolInstances[poolIndex].CapturedInspection.ChangeSetIndex < _LastChangeSetIndex)
                    {
                        _PoolInstances[poolIndex].InstanceState = InstanceStateType.LOCKED;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Passes out Captured Inspection buffer for capture (receive)
        /// </summary>
        /// <returns></returns>
        public CapturedInspection TakeInspectionForReceive()
        {
            lock (_AccessLock)
            {
                if (IsInspectionBeingReceived())
                {
                    return null;
                }

                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].InstanceState == InstanceStateType.AVAILABLE)
                    {
                        _PoolInstances[index].InstanceState = InstanceStateType.RECEIVING;
                        _PoolInstances[index].CapturedInspection.Reset();
                        return _PoolInstances[index].CapturedInspection;
                    }
                }

                return null;
            }
        }

        public bool SetInspectionReceived(CapturedInspection capturedInspection)
        {
            if (capturedInspection == null)
            {
                throw new ArgumentNullException("capturedInspection");
            }

            lock (_AccessLock)
            {
                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].CapturedInspection == capturedInspection)
                    {
                        if (_PoolInstances[index].InstanceState != InstanceStateType.RECEIVING)
                        {
                            throw new Exception("SetReceived - Internal state mismatch");
                        }
                        _LastReceivedFrameNumber = _PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance;

                        if (_PoolInstances[index].CapturedInspection.ChangeSetIndex < _LastChangeSetIndex)
                        {
                            _PoolInstances[index].InstanceState = InstanceStateType.UNLOCKED;
                        }
                        else
                        {
                            _PoolInstances[index].InstanceState = InstanceStateType.RECEIVED;
                        }

                        UnlockUnwantedInstances();

                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Positively identifies the specified return-entry and gets the newest entry which was stored after the 
        /// specified entry. If the specified entry is not passed in, simply returns the newest entry.
        /// </summary>
        /// <param name="returningCapturedInspection"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception">When specified non-null return-entry is not found.</exception>
        public CapturedInspection TakeReceivedInspection(CapturedInspection returningCapturedInspection, ref bool inputsChanged)
        {
            int lockingEntryIndex = -1;
            int returningEntryIndex = -1;

            lock (_AccessLock)
            {
                inputsChanged = false;

                if (returningCapturedInspection != null)
                {
                    bool foundReturningEntry = false;

                    for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                    {
                        if (_PoolInstances[index].CapturedInspection == returningCapturedInspection)
                        {
                            returningEntryIndex = index;

                            if (_PoolInstances[index].InstanceState == InstanceStateType.FROZEN)
                            {
                                // If Live update is frozen, the current locked inspection is frozen,
                                //   and shouldn't be unlocked (freed). 
                                return null;
                            }
                            
                            if (_PoolInstances[index].InstanceState != InstanceStateType.LOCKED)
                            {
                                throw new Exception("TakeReceivedInspection - returned inspection state mismatch");
                            }

                            foundReturningEntry = true;
                            break;
                        }
                    }

                    if (!foundReturningEntry)
                    {
                        // You may very well get here if the Capture channel aborted while we're processing an inspection.
                        // The fundamental liveupdate principle is that we would always process lastest inspection data.
                        // Since the capture channel may have restarted with inspections restarting, the data MAY be a different data.
                        // So we don't return the requested data.
                        throw new Exception("TakeReceivedInspection - specified return entry was not found");
                    }
                }

                lockingEntryIndex = LookupNewestEntryIndex();
                if (lockingEntryIndex < 0 || lockingEntryIndex >= MAXIMUM_POOL_INSTANCES)
                {
                    return null;
                }

                _PoolInstances[lockingEntryIndex].InstanceState = InstanceStateType.LOCKED;
                _LastLockedFrameNumber = _PoolInstances[lockingEntryIndex].CapturedInspection.StandardExportHeader.PayloadInstance;

                CapturedInspection.Result res = _PoolInstances[lockingEntryIndex].CapturedInspection.Parse();
                if (res != CapturedInspection.Result.OK)
                {
                    // The entry that failed to parse goes back to be released; the returning
                    // entry stays locked with the caller, who still holds it.
                    _PoolInstances[lockingEntryIndex].InstanceState = InstanceStateType.UNLOCKED;
                    throw new Exception("CapturedInspectionPool - parse during take inspectionf failed.");
                }
                if (_PoolInstances[lockingEntryIndex].CapturedInspection.ChangeSetIndex > _LastChangeSetIndex)
                {
                    inputsChanged = true;
                }

                if (returningEntryIndex >= 0)
                {
                    _PoolInstances[returningEntryIndex].InstanceState = InstanceStateType.UNLOCKED;
                }

                UnlockUnwantedInstances();

                return _PoolInstances[lockingEntryIndex].CapturedInspection;
            }
        }

        public bool TakeInspectionForRelease(ref uint frameNumber)
        {
            lock (_AccessLock)
            {
                frameNumber = 0;
                if (IsInspectionBeingReleased())
                {
                    return false;
                }

                UnlockUnwantedInstances();

                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].InstanceState == InstanceStateType.UNLOCKED)
                    {
                        _PoolInstances[index].InstanceState = InstanceStateType.RELEASING;
                        frameNumber = _PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance;
                        return true;
                    }
                }

                return false;
            }
        }

        public void SetInspectionReleaseCompleted(uint frameNumber)
        {
            lock (_AccessLock)
            {
                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance == frameNumber)
                    {
                        if (_PoolInstances[index].InstanceState != InstanceStateType.RELEASING)
                        {
                            throw new Exception("Attempt to release a frame which is not in RELEASING state.");
                        }

                        _PoolInstances[index].InstanceState = InstanceStateType.AVAILABLE;
                        _PoolInstances[index].CapturedInspection.Reset();
                        return;
                    }
                }

                throw new Exception("Attempt to release a unknown frame.");
            }
        }

        public bool FreezeLockedEntry(ref uint lockedFrameNumber)
        {
            lockedFrameNumber = 0;

            lock (_AccessLock)
            {
                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].InstanceState == InstanceStateType.FROZEN)
                    {
                        lockedFrameNumber = _PoolInstances[index].CapturedInspection.FrameNumber;
                        return true;
                    }

                    if (_PoolInstances[index].InstanceState == InstanceStateType.LOCKED)
                    {
                        _PoolInstances[index].InstanceState = InstanceStateType.FROZEN;
                        lockedFrameNumber = _PoolInstances[index].CapturedInspection.FrameNumber;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the frozen inspection to the locked state. 
        /// </summary>
        public bool UnFreezeLockedEntry()
        {
            lock (_AccessLock)
            {
                for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
                {
                    if (_PoolInstances[index].InstanceState == InstanceStateType.FROZEN)
                    {
                        _PoolInstances[index].InstanceState = InstanceStateType.LOCKED;
                        return true;
                    }
                }

                return false;
            }
        }

        private int LookupNewestEntryIndex()
        {
            uint biggestFrameCounter = 0;
            int indexFoundWithBiggestFrameCounter = -1;
            for (int index = 0; index < MAXIMUM_POOL_INSTANCES; index++)
            {
                if (_PoolInstances[index].InstanceState == InstanceStateType.RECEIVED &&
                    _PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance > _LastLockedFrameNumber &&
                    _PoolInstances[index].CapturedInspection.ChangeSetIndex >= _LastChangeSetIndex)

                {
                    if (indexFoundWithBiggestFrameCounter == -1)
                    {
                        indexFoundWithBiggestFrameCounter = index;
                        biggestFrameCounter = _PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance;
                        continue;
                    }

                    if (_PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance > biggestFrameCounter)
                    {
                        indexFoundWithBiggestFrameCounter = index;
                        biggestFrameCounter = _PoolInstances[index].CapturedInspection.StandardExportHeader.PayloadInstance;
                        continue;
                    }
                }
            }

            return indexFoundWithBiggestFrameCounter;
        }

        public PoolInstance GetPoolInstance(int index)
        {
            if (index < 0 || index >= MAXIMUM_POOL_INSTANCES)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _PoolInstances[index];
        }

        public uint LastReceivedFrameNumber
        {
            get { return _LastReceivedFrameNumber; }
        }

        public uint LastChangeSetIndex
        {
            get { return _LastChangeSetIndex; }

            set
            {
                lock (_AccessLock)
                {
                    if (value != _LastChangeSetIndex)
                    {
                        _LastChangeSetIndex = value;
                    }
                }
            }
        }

        private void Dump(String caller)
        {
            String s = String.Format("{0, 20}:  {1, 15} {2, 15} {3,15}", caller, _PoolInstances[0].InstanceState, _PoolInstances[1].InstanceState, _PoolInstances[2].InstanceState);
        }
    }
}
