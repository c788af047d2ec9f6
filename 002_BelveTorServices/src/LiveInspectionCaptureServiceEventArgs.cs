/*
 * Carries either an Inspection or a CapturedInspection to event subscribers; each constructor sets
 * one and leaves the other null, so a handler can tell which kind it received by which property is
 * non-null.
 */
using System;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Services
{
    public class LiveInspectionCaptureServiceEventArgs : EventArgs
    {
        private readonly Inspection _Inspection = null;
        private readonly CapturedInspection _CapturedInspection = null;

        public LiveInspectionCaptureServiceEventArgs(Inspection inspection)
        {
            _Inspection = inspection;
            _CapturedInspection = null;
        }

        public LiveInspectionCaptureServiceEventArgs(CapturedInspection capturedInspection)
        {
            _Inspection = null;
            _CapturedInspection = capturedInspection;
        }

        public Inspection Inspection
        {
            get { return _Inspection; }
        }

        public CapturedInspection CapturedInspection
        {
            get { return _CapturedInspection; }
        }
    }
}
