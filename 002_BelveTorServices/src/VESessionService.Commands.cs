/*
 * Sends sensor operations to the server by filling in command arguments and running bound command
 * values, and pushes image files to the sensor. Most command methods first check that a sensor is
 * connected. They then take a CommandValue, either looked up on a tool by its instance index or
 * held in a field bound elsewhere, write arguments into its PendingValue entries and call
 * ExecuteCommandOnServer. Most of them skip the call while an earlier request on the same command
 * is still pending. Callers that pass onComplete get it attached to the command value, and
 * RemoveInspections chains those callbacks to remove slots one after another. Uploads, downloads
 * and image sends go through MaintenanceService, and PushImagesToSensor guards them with the
 * shared _ImageIOBusy flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        /// <summary>
        /// This operates the SI server side command, Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure.
        /// </summary>
        /// <param name="ToolIndex">The instance index of the tool to use for auto exposure control.</param>
        /// <exception cref="Exception"></exception>
        public void StartAutoExposure(uint ToolIndex)
        {
            // A missing sensor is treated as a caller error and thrown, rather than ignored like a
            // missing tool or command further down.
            if (this.Sensor == null) {
                throw new Exception("Attempt to StartAutoExposure when not up and running");
            }

            // The tool is found by its InstanceIndex, not by its position in the collection. If no
            // tool has that index, the method returns without sending anything and without any
            // error.
            foreach (Tool sensorInspectionTool in this.Sensor.Inspection.Tools) {
                if (sensorInspectionTool.InstanceIndex == ToolIndex) {
                    // The field is overwritten on every call with the command value of whichever
                    // tool matched last, so it always refers to the most recently targeted tool.
                    _StartAutoExposureCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure");
                    // The command is sent only when the tool exposes it and no earlier request on
                    // it is still pending, so repeated clicks do not stack up requests.
                    if (_StartAutoExposureCommandValue != null && !_StartAutoExposureCommandValue.IsRequestPending) {
                        this._StartAutoExposureCommandValue.ExecuteCommandOnServer();
                        return;
                    }
                    // The search stops at the first tool with a matching index, even when that
                    // tool has no such command or its command is busy. In that case the call has
                    // no effect.
                    break;
                }
            }
        }
        /// <summary>
        /// This operates the SI server side command, Sensor.Inspection.Tools.Camera.Operations.AbortAutoExposure.
        /// </summary>
        /// <param name="ToolIndex">The instance index of the tool to use for auto exposure control.</param>
        /// <exception cref="Exception"></exception>
        public void AbortAutoExposure(uint ToolIndex)
        {
            // Same lookup-and-send sequence as StartAutoExposure, but for the abort command path.
            if (this.Sensor == null) {
                throw new Exception("Attempt to AbortAutoExposure when not up and running");
            }

            foreach (Tool sensorInspectionTool in this.Sensor.Inspection.Tools) {
                if (sensorInspectionTool.InstanceIndex == ToolIndex) {
                    // The field is replaced by the matched tool's abort command, or set to null
                    // when the tool does not expose it.
                    _AbortAutoExposureCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.AbortAutoExposure");
                    if (_AbortAutoExposureCommandValue != null && !_AbortAutoExposureCommandValue.IsRequestPending) {
                        this._AbortAutoExposureCommandValue.ExecuteCommandOnServer();
                        return;
                    }
                    // A matched tool with no abort command, or with one already pending, ends the
                    // search without sending.
                    break;
                }
            }
        }
        /// <summary>
        /// This operates the SI server side command, Sensor.Inspection.Tools.Camera.Operations.UndoAutoExposure.
        /// </summary>
        /// <param name="ToolIndex">The instance index of the tool to use for auto exposure control.</param>
        /// <exception cref="Exception"></exception>
        public void UndoAutoExposure(uint ToolIndex)
        {
            // Same sequence again, for the undo command path, with the same silent return when
            // nothing matches.
            if (this.Sensor == null) {
                throw new Exception("Attempt to UndoAutoExposure when not up and running");
            }

            foreach (Tool sensorInspectionTool in this.Sensor.Inspection.Tools) {
                if (sensorInspectionTool.InstanceIndex == ToolIndex) {
                    // Fetched fresh from the matched tool on each call rather than bound once,
                    // because each tool has its own command instance.
                    _UndoAutoExposureCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.UndoAutoExposure");
                    if (_UndoAutoExposureCommandValue != null && !_UndoAutoExposureCommandValue.IsRequestPending) {
                        this._UndoAutoExposureCommandValue.ExecuteCommandOnServer();
                        return;
                    }
                    // The first matching tool decides the outcome, even when its command could not
                    // be sent.
                    break;
                }
            }
        }

        /// <summary>
        /// Captures one image. In emulator mode the local image loader is triggered, and on a real
        /// sensor the trigger-immediate command is sent to the server.
        /// </summary>
        public void Snap()
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to snap when not up and running");
            }
            // With an emulator no server command is used, so _TriggerImmediateCommandValue is not
            // touched on that path.
            if (this.IsEmulator)
            {
                // The argument false is passed to the loader's Trigger call unchanged.
                _ImageLoader.Trigger(false);
            }
            else
            {
                // A snap requested while a previous trigger is still pending is dropped, not
                // queued.
                if (!_TriggerImmediateCommandValue.IsRequestPending)
                {
                    this._TriggerImmediateCommandValue.ExecuteCommandOnServer();
                }
            }
        }

        /// <summary>
        /// Teaches the match tool with the given instance index. The index is passed to the server
        /// both by choosing the tool's command and as the command's ToolIndex argument.
        /// </summary>
        public void Teach(uint ToolIndex)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to teach with null sensor");
            }

            foreach (Tool sensorInspectionTool in this.Sensor.Inspection.Tools) {
                if (sensorInspectionTool.InstanceIndex == ToolIndex) {
                    // The command is looked up on the matched tool. If that tool has no Teach
                    // command, the loop breaks and the call does nothing.
                    _TeachCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Match.Operations.Teach");
                    if (_TeachCommandValue == null) {
                        break;
                    }
                    // A direct cast is used, so a parameter of another type throws
                    // InvalidCastException, while a missing parameter comes back null and is
                    // skipped below.
                    Integer32Value arg = (Integer32Value)_TeachCommandValue.GetParam("Sensor.Inspection.Tools.Match.Operations.Teach.Arguments.ToolIndex");
                    if (arg != null) {
                        // The uint index is cast to int for the Integer32 argument, so index 5 is
                        // written as 5.
                        arg.PendingValue = (int)ToolIndex;
                    }
                    // Runs with the BACKGROUND_TEACH frame lock. The command is sent even when the
                    // ToolIndex argument was missing and left unset.
                    this._TeachCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_TEACH);
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same steps as Teach, but for the barcode tool's auto-learn command path.
        /// </summary>
        public void BarcodeAutoLearn (uint ToolIndex)
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to learn with null sensor");
            }

            foreach (Tool sensorInspectionTool in this.Sensor.Inspection.Tools)
            {
                if (sensorInspectionTool.InstanceIndex == ToolIndex)
                {
                    // Taken from the tool whose InstanceIndex matches. A tool without this command
                    // ends the search silently.
                    _BarcodeAutoLearnCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Barcode.Operations.BarcodeAutoLearn");
                    if (_BarcodeAutoLearnCommandValue == null)
                    {
                        break;
                    }
                    Integer32Value arg = (Integer32Value)_BarcodeAutoLearnCommandValue.GetParam("Sensor.Inspection.Tools.Barcode.Operations.BarcodeAutoLearn.Arguments.ToolIndex");
                    if (arg != null)
                    {
                        // The tool index is written as an int argument before the command runs.
                        arg.PendingValue = (int)ToolIndex;
                    }
                    // Uses the same BACKGROUND_TEACH frame lock as Teach.
                    this._BarcodeAutoLearnCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_TEACH);
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the base-tool SetReferenceAnchor command for the tool with the given instance
        /// index.
        /// </summary>
        public void SetReferenceAnchor(uint toolIndex)
        {

            foreach (var sensorInspectionTool in Sensor.Inspection.Tools) {
                if (sensorInspectionTool.InstanceIndex == toolIndex) {
                    _SetReferenceAnchorCommandValue = sensorInspectionTool.GetCommandValue("Sensor.Inspection.Tools.Base.Operations.SetReferenceAnchor");
                    if (_SetReferenceAnchorCommandValue == null) {
                        break;
                    }

                    // A pending request means an earlier anchor set is still in flight, so this
                    // call returns without sending a second one.
                    if (_SetReferenceAnchorCommandValue.IsRequestPending) {
                        return;
                    }

                    // Executes under the BACKGROUND_TEACH frame lock. The break afterwards ends
                    // the search after the first matching tool.
                    this._SetReferenceAnchorCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_TEACH);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the tool commands, this one relies on a command value bound ahead of time, so a
        /// missing binding is reported as its own exception.
        /// </summary>
        public void ResetSystemDebugLog()
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to ResetSystemDebugLog when not up and running");
            }
            // This exception tells "sensor connected but command not yet bound" apart from "sensor
            // not connected".
            if (_ResetSystemDebugLogCommandValue == null)
            {
                throw new Exception("Attempt to ResetSystemDebugLog before command binding completed");
            }

            // After the throw above, only the pending check has any effect here. A reset requested
            // while one is running is skipped.
            if (_ResetSystemDebugLogCommandValue != null && !_ResetSystemDebugLogCommandValue.IsRequestPending)
            {
                this._ResetSystemDebugLogCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Product change counts as allowed only when the sensor is connected, the change-by-number
        /// command is bound, and that command has no request pending. Any one of these failing
        /// gives false.
        /// </summary>
        public bool IsProductChangeAllowed()
        {
            var isAllowed = true;
            // A disconnected sensor returns false directly instead of throwing, so callers can use
            // this as a plain query.
            if (Sensor == null) {
                return false;
            }

            if (_ProductChangeByNumberCommandValue == null) {
                return false;
            }

            // Only the change-by-number command's pending state is checked here, and both
            // ProductChange overloads use this method.
            if (_ProductChangeByNumberCommandValue.IsRequestPending)
            {
                isAllowed = false;
            }
            return isAllowed;
        }

        /// <summary>
        /// Changes the active product by inspection name, after IsProductChangeAllowed passes.
        /// </summary>
        public void ProductChange(string inspectionName)
        {
            if (!this.IsProductChangeAllowed()) {
                throw new Exception("Attempt to ProductChange(byName) when not allowed");
            }
            // The name argument is cast to StringValue; if it is missing, the exception below is
            // thrown and nothing is sent.
            var arg = (StringValue)_ProductChangeByNameCommandValue.GetParam("Sensor.System.ProductChange.ChangeByName.Arguments.InspectionName");
            if (arg == null) {
                throw new Exception("Attempt to access method argument failed");
            }
            arg.PendingValue = inspectionName;
            Log.DebugFormat("Sending product change: {0}", inspectionName);
            // The by-name command is sent only if it is bound and idle. Otherwise the argument
            // stays set but no request goes out.
            if (this._ProductChangeByNameCommandValue != null && !this._ProductChangeByNameCommandValue.IsRequestPending) {
                this._ProductChangeByNameCommandValue.ExecuteCommandOnServer();
            }
        }
        /// <summary>
        /// Changes the active product by slot number. The flow matches the by-name overload, but
        /// uses the by-number command.
        /// </summary>
        public void ProductChange(ushort inspectionNumber)
        {
            if (!this.IsProductChangeAllowed()) {
                throw new Exception("Attempt to ProductChange(byNumber) when not allowed");
            }

            var arg = (Integer32Value)_ProductChangeByNumberCommandValue.GetParam("Sensor.System.ProductChange.ChangeByNumber.Arguments.InspectionNumber");
            if (arg == null) {
                throw new Exception("Attempt to access method argument failed");
            }

            // The ushort is widened to the argument's value without loss; for example, slot 12 is
            // sent as 12.
            arg.PendingValue = inspectionNumber;
            Log.DebugFormat("Sending product change: {0}", inspectionNumber);

            // If a request on this command is already pending, the number written above is left in
            // PendingValue and nothing is sent.
            if (this._ProductChangeByNumberCommandValue != null && !this._ProductChangeByNumberCommandValue.IsRequestPending) {
                this._ProductChangeByNumberCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Sends the AddInspection command with no arguments and no completion callback. The call
        /// is skipped quietly when the command is unbound or pending.
        /// </summary>
        public void AddInspection()
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to AddInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddInspection");
            if (this._AddInspectionCommandValue != null && !this._AddInspectionCommandValue.IsRequestPending) {
                this._AddInspectionCommandValue.ExecuteCommandOnServer();
            }
        }
        
        /// <summary>
        /// Creates an inspection with a given slot number and name. Both arguments must exist on
        /// the command, or an exception is thrown before anything is sent.
        /// </summary>
        public void AddNewInspection(ushort inspectionNumber, string inspectionName, Action<CommandValueException> onComplete = null)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to AddNewInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddNewInspection");

            Integer32Value inspNumberArg = (Integer32Value)_AddNewInspectionCommandValue.GetParam("Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionNumber");
            if (inspNumberArg == null) {
                throw new Exception("Attempt to access method argument failed");
            }
            // The ushort slot number is cast to short before it is stored, so numbers up to 32767
            // keep their value; for example, 4 is stored as 4.
            inspNumberArg.PendingValue = (short)inspectionNumber;
            StringValue inspNameArg = (StringValue)_AddNewInspectionCommandValue.GetParam("Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionName");
            if (inspNameArg == null) {
                throw new Exception("Attempt to access method argument failed");
            }
            inspNameArg.PendingValue = inspectionName;

            // The callback is optional here. When given, it is attached before the pending check
            // below, so it is registered even when the execute is skipped.
            if (onComplete != null) {
                AttachOnCompletedAction(_AddNewInspectionCommandValue, onComplete);
            }

            if (this._AddNewInspectionCommandValue != null && !this._AddNewInspectionCommandValue.IsRequestPending) {
                this._AddNewInspectionCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Same as the parameterless AddInspection, but the caller's onComplete is attached to the
        /// command value first.
        /// </summary>
        public void AddInspection(Action<CommandValueException> onComplete)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to AddInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddInspection");
            AttachOnCompletedAction(_AddInspectionCommandValue, onComplete);
            if (this._AddInspectionCommandValue != null && !this._AddInspectionCommandValue.IsRequestPending) {
                this._AddInspectionCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Convenience overload that passes true for pullFromServerOnComplete.
        /// </summary>
        public void RemoveInspection(ushort inspectionNumber, Action<CommandValueException> onComplete)
        {
            this.RemoveInspection(inspectionNumber, true, onComplete);
        }

        /// <summary>
        /// Removes the inspection in one slot. The slot number is written to the command's argument
        /// and onComplete is attached before the command is sent.
        /// </summary>
        public void RemoveInspection(ushort inspectionNumber, bool pullFromServerOnComplete, Action<CommandValueException> onComplete)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to RemoveInspection when not up and running");
            }

            // The argument lookup uses _RemoveInspectionCommandValue without a null check, so the
            // command must already be bound.
            var arg = (Integer32Value)_RemoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.RemoveInspection.Arguments.InspectionNumber");
            if (arg == null) {
                throw new Exception("Attempt to access method argument failed");
            }
            arg.PendingValue = inspectionNumber;
            Log.Debug("Sending Sensor.System.ProductChange.RemoveInspection");

            // The callback is attached before the pending check, so it stays attached even if this
            // call does not send.
            AttachOnCompletedAction(_RemoveInspectionCommandValue, onComplete);

            if (this._RemoveInspectionCommandValue != null && !this._RemoveInspectionCommandValue.IsRequestPending) {
                this._RemoveInspectionCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Removes several slots one at a time: each removal starts only after the previous one
        /// reports completion through its callback. For example, with slots [3, 5], slot 3 is
        /// removed first, its success starts slot 5, and success on 5 empties the queue and calls
        /// onComplete(null).
        /// </summary>
        public void RemoveInspections(IEnumerable<ushort> inspectionNumbers, Action<CommandValueException> onComplete)
        {
            // Copies the input so that dequeuing does not change the caller's collection. The
            // input is enumerated once, here.
            var queue = new List<ushort>(inspectionNumbers);
            // Both delegates are declared before either is assigned, because each lambda refers to
            // the other.
            Action processNext = null;
            Action<CommandValueException> onItemComplete = null;
            ushort targetSlot;

            processNext = new Action(() =>
            {
                targetSlot = queue[0];
                queue.RemoveAt(0);
                // Passes false for pullFromServerOnComplete on every item, and the per-item
                // callback drives the next step.
                this.RemoveInspection(targetSlot, false, onItemComplete);
            });

            onItemComplete = new Action<CommandValueException>(itemException =>
            {
                // The first failure stops the chain. Slots not yet removed stay in the queue and
                // are never sent, and onComplete gets that item's exception.
                if (itemException != null) {
                    onComplete(itemException);
                    return;
                }

                // Completion with an empty queue means every slot was removed without error, so
                // null is reported as success.
                if (queue == null || queue.Count == 0) {
                    onComplete(null);
                    return;
                }

                processNext();
            });

            // An empty input never touches the server, and onComplete runs at once, on the
            // caller's thread.
            if (queue.Count == 0) {
                onComplete(null);
                return;
            }

            processNext();
        }

        /// <summary>
        /// Synchronously uploads an inspection buffer into a slot through MaintenanceService and
        /// returns the operation type it reports.
        /// </summary>
        public MaintenanceOperationEventType UploadInspection(ushort inspectionNumber, byte[] buffer)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to UploadInspection when Sensor not up and running");
            }
            try {
                return this.MaintenanceService.UploadInspectionToSensor(inspectionNumber, buffer);
            } catch (Exception) {
                Log.ErrorFormat("UploadInspectionToSensor failure: {0}", inspectionNumber);
                throw;
            }
        }

        /// <summary>
        /// Synchronously downloads an inspection's bytes from the slot. A null result is logged and
        /// returned as is, not turned into an exception.
        /// </summary>
        public byte[] DownloadInspection(ushort inspectionNumber)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to DownloadInspection when Sensor not up and running");
            }

            byte[] buffer = this.MaintenanceService.DownloadInspectionFromSensor(inspectionNumber);
            if (buffer == null) {
                Log.Error("Got null byte buffer...");
            } else {
                Log.ErrorFormat("Got byte buffer, length is:{0}", buffer.Length);
            }
            return buffer;
        }

        /// <summary>
        /// Copies an inspection from one slot to another under a new name. It returns false without
        /// sending when the command, the inspection directory value, or any of the three arguments
        /// is missing. True means only that the command was sent; the outcome arrives through
        /// onComplete.
        /// </summary>
        public bool CopyInspection(
            ushort sourceSlotNum, 
            ushort destinationSlotNum, 
            string newName, 
            Action<CommandValueException> onComplete
        )
        {
            Log.Debug("Sending Sensor.System.ProductChange.CopyInspection");

            // Both fields are copied into locals so that the completion lambda keeps using these
            // same instances, even if the fields are rebound before it runs.
            CommandValue copyCmdValue = _CopyInspectionCommandValue;
            InspectionInfoListValue inspDirectoryValue = _InspectionDirectoryValue;

            if (copyCmdValue == null) {
                return false;
            }

            if (inspDirectoryValue == null) {
                return false;
            }

            var sourceSlotArg = (Integer32Value) copyCmdValue.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberSource");
            var destinationSlotArg = (Integer32Value)copyCmdValue.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberDestination");
            var inspectionNameArg = (StringValue)copyCmdValue.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionName");
            if (sourceSlotArg == null || destinationSlotArg == null || inspectionNameArg == null) {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }

            // The ushort slot numbers are widened to the Integer32 arguments; for example, source
            // 2 and destination 7 are sent as 2 and 7.
            sourceSlotArg.PendingValue = sourceSlotNum;
            destinationSlotArg.PendingValue = destinationSlotNum;
            inspectionNameArg.PendingValue = newName;

            // On completion, the callback waits briefly for any directory refresh in progress,
            // hands the copy result to the caller, and then asks the server for a fresh directory
            // so that the new slot shows up.
            AttachOnCompletedAction(copyCmdValue, copyError =>
            {
                // Wait up to 2 seconds for the inspection directory request to finish...
                SpinWait.SpinUntil(() => !inspDirectoryValue.IsRequestPending, TimeSpan.FromSeconds(2));

                // onComplete is called before the directory pull starts, so the caller sees the
                // result before the refreshed directory arrives.
                onComplete(copyError);
                inspDirectoryValue.PullValueFromServer();
            });

            // This path does not check IsRequestPending before sending.
            copyCmdValue.ExecuteCommandOnServer();
            return true;
        }

        /// <summary>
        /// Moves an inspection between slots. It returns false only when an argument is missing;
        /// true is returned even when a pending request stops the send.
        /// </summary>
        public bool MoveInspection(ushort sourceSlotNum, ushort destinationSlotNum)
        {
            // _MoveInspectionCommandValue is used here before the null check further down, so it
            // must already be bound.
            var sourceSlotArg = (Integer32Value)_MoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberSource");
            var destinationSlotArg = (Integer32Value)_MoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberDestination");

            if (sourceSlotArg == null || destinationSlotArg == null)
            {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }

            sourceSlotArg.PendingValue = sourceSlotNum;
            destinationSlotArg.PendingValue = destinationSlotNum;

            Log.Debug("Sending Sensor.System.ProductChange.MoveInspection");

            if (this._MoveInspectionCommandValue != null && !this._MoveInspectionCommandValue.IsRequestPending)
            {
                this._MoveInspectionCommandValue.ExecuteCommandOnServer();
            }

            return true;
        }

        /// <summary>
        /// Renames the inspection in a slot. The callback is attached before sending, and the
        /// return value means only that both arguments were found and set.
        /// </summary>
        public bool RenameInspection(ushort slotNum, string newName, Action<CommandValueException> onComplete)
        {
            var sourceSlotArg = (Integer32Value)_RenameInspectionCommandValue.GetParam("Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionNumber");
            var inspectionNameArg = (StringValue)_RenameInspectionCommandValue.GetParam("Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionName");

            if (sourceSlotArg == null || inspectionNameArg == null)
            {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }

            sourceSlotArg.PendingValue = slotNum;
            inspectionNameArg.PendingValue = newName;

            Log.Debug("Sending Sensor.System.ProductChange.ChangeInspectionName");

            // Attached whether or not the execute below goes ahead.
            AttachOnCompletedAction(_RenameInspectionCommandValue, onComplete);

            if (this._RenameInspectionCommandValue != null && !this._RenameInspectionCommandValue.IsRequestPending)
            {
                this._RenameInspectionCommandValue.ExecuteCommandOnServer();
            }
            return true;
        }

        /// <summary>
        /// Synchronously fetches the list of occupied slot numbers through MaintenanceService. The
        /// list may be null, which is logged and returned unchanged.
        /// </summary>
        public List<uint> DownloadInspectionSlotList()
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to DownloadInspectionSlotList when Sensor not up and running");
            }

            var buffer = this.MaintenanceService.DownloadInspectionSlotListFromSensor();
            if (buffer == null) {
                Log.Error("Got null inspection list");
            } else {
                Log.ErrorFormat("Got inspection list, length is:{0}", buffer.Count);
            }

            return buffer;
        }

        /// <summary>
        /// Adds a tool whose type is picked by matching toolTypeName against the TextID of the
        /// argument's possible enumeration entries.
        /// </summary>
        public void AddTool(string toolTypeName)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to AddTool when not up and running");
            }
            // The `as` cast leaves arg null when the parameter is missing or is not an
            // enumeration, and in that case nothing is sent.
            var arg = this._AddToolCommandValue.GetParam("Sensor.Inspection.AddTool.Arguments.ToolType") as EnumerationValue;
            if (arg != null) {
                // First throws InvalidOperationException when no entry's TextID equals
                // toolTypeName, so an unknown type name fails before any command is sent.
                arg.PendingValue = arg.PossibleEntries.First(o => o.TextID == toolTypeName);
                Log.DebugFormat("Sending Sensor.Inspection.AddTool: {0}", toolTypeName);
                // Tool-list edits run under the BACKGROUND_PREVIEW frame lock, and this path sends
                // without a pending check.
                this._AddToolCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            }
        }

        /// <summary>
        /// Removes one tool by index. The inspection number argument is always set to 1.
        /// </summary>
        public void RemoveTool(int toolIndex)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to RemoveTool when not up and running");
            }

            // Fixed inspection number written into the command's InspectionNumber argument on
            // every call.
            var inspectionNumber = 1;

            var toolIndexArg = this._RemoveToolCommandValue.GetParam("Sensor.Inspection.RemoveTool.Arguments.ToolIndex") as Integer32Value;
            var inspectionNumberArg = this._RemoveToolCommandValue.GetParam("Sensor.Inspection.RemoveTool.Arguments.InspectionNumber") as Integer32Value;
            // Both arguments must be present as Integer32Value, or the method returns without
            // sending and without logging.
            if (toolIndexArg != null && inspectionNumberArg != null) {
                toolIndexArg.PendingValue = toolIndex;
                inspectionNumberArg.PendingValue = inspectionNumber;
                Log.DebugFormat("Sending Sensor.Inspection.RemoveTool: {0},{1}", toolIndex, inspectionNumber);
                this._RemoveToolCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            }
        }

        /// <summary>
        /// Same shape as RemoveTool but for the RemoveAllToolsFrom command, again with inspection
        /// number 1.
        /// </summary>
        public void RemoveAllToolsFrom(int toolIndex)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to RemoveAllToolFrom when not up and running");
            }

            var inspectionNumber = 1;

            // Each argument is looked up with `as`, so a wrong type behaves the same as a missing
            // one: the call silently does nothing.
            var toolIndexArg = this._RemoveAllToolsFromCommandValue.GetParam("Sensor.Inspection.RemoveAllToolsFrom.Arguments.ToolIndex") as Integer32Value;
            var inspectionNumberArg = this._RemoveAllToolsFromCommandValue.GetParam("Sensor.Inspection.RemoveAllToolsFrom.Arguments.InspectionNumber") as Integer32Value;
            if (toolIndexArg != null && inspectionNumberArg != null) {
                toolIndexArg.PendingValue = toolIndex;
                inspectionNumberArg.PendingValue = inspectionNumber;
                Log.DebugFormat("Sending Sensor.Inspection.RemoveAllToolFrom: {0},{1}", toolIndex, inspectionNumber);
                this._RemoveAllToolsFromCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            }
        }

        /// <summary>
        /// Copies the tool at the given index, with inspection number 1, under the
        /// BACKGROUND_PREVIEW frame lock.
        /// </summary>
        public void CopyTool(int toolIndex)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to CopyTool when not up and running");
            }

            var inspectionNumber = 1;

            var toolIndexArg = this._CopyToolCommandValue.GetParam("Sensor.Inspection.CopyTool.Arguments.ToolIndex") as Integer32Value;
            var inspectionNumberArg = this._CopyToolCommandValue.GetParam("Sensor.Inspection.CopyTool.Arguments.InspectionNumber") as Integer32Value;
            if (toolIndexArg != null && inspectionNumberArg != null) {
                toolIndexArg.PendingValue = toolIndex;
                inspectionNumberArg.PendingValue = inspectionNumber;
                Log.DebugFormat("Sending Sensor.Inspection.CopyTool: {0},{1}", toolIndex, inspectionNumber);
                this._CopyToolCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            }
        }

        /// <summary>
        /// Moves a tool between positions. The caller's indexes are converted from zero-based to
        /// one-based before they are sent.
        /// </summary>
        public void MoveTool(int sourceToolIndex, int targetToolIndex)
        {
            if (this.Sensor == null) {
                throw new Exception("Attempt to MoveTool when not up and running");
            }

            var sourceIndexArg = this._MoveToolCommandValue.GetParam("Sensor.Inspection.MoveTool.Arguments.SourceIndex") as Integer32Value;
            var targetIndexArg = this._MoveToolCommandValue.GetParam("Sensor.Inspection.MoveTool.Arguments.TargetIndex") as Integer32Value;

            if (sourceIndexArg != null && targetIndexArg != null) {
                // Adds 1 to both indexes; for example, moving index 0 to index 2 sends SourceIndex
                // 1 and TargetIndex 3.
                sourceIndexArg.PendingValue = sourceToolIndex+1;
                targetIndexArg.PendingValue = targetToolIndex+1;

                // The log shows the indexes the caller passed, not the incremented values that
                // were sent.
                Log.DebugFormat("Sending Sensor.Inspection.MoveTool: SourceIndex:{0}, TargetIndex{1}", sourceToolIndex, targetToolIndex);
                this._MoveToolCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            }
        }

        /// <summary>
        /// Starts publishing inspection logs. As with ResetSystemDebugLog, a disconnected sensor
        /// and an unbound command each throw, and a pending request skips the send.
        /// </summary>
        public void PublishInspectionLogs()
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to PublishInspectionLogs when not up and running");
            }

            if (_InspectionLogsPublishCommandValue == null)
            {
                throw new Exception("Attempt to PublishInspectionLogs before command binding completed");
            }

            if (_InspectionLogsPublishCommandValue != null && !_InspectionLogsPublishCommandValue.IsRequestPending)
            {
                this._InspectionLogsPublishCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Aborts a log publish using its own bound command, with the same checks as
        /// PublishInspectionLogs.
        /// </summary>
        public void AbortPublishInspectionLogs()
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to AbortPublishInspectionLogs when not up and running");
            }

            if (_InspectionLogsAbortPublishCommandValue == null)
            {
                throw new Exception("Attempt to AbortPublishInspectionLogs before command binding completed");
            }

            if (_InspectionLogsAbortPublishCommandValue != null && !_InspectionLogsAbortPublishCommandValue.IsRequestPending)
            {
                this._InspectionLogsAbortPublishCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Flushes inspection logs. It throws when the sensor is disconnected or the command is not
        /// yet bound, and skips the send while a request is pending.
        /// </summary>
        public void FlushInspectionLogs()
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to FlushInspectionLogs when not up and running");
            }

            if (_InspectionLogsFlushCommandValue == null)
            {
                throw new Exception("Attempt to FlushInspectionLogs before command binding completed");
            }

            if (_InspectionLogsFlushCommandValue != null && !_InspectionLogsFlushCommandValue.IsRequestPending)
            {
                this._InspectionLogsFlushCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Unlike the log commands, an unbound reset command is skipped silently rather than
        /// thrown.
        /// </summary>
        public void ResetInspectionResults()
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to Reset Inspection Results when not up and running");
            }

            if (_InspectionResultsResetCommandValue != null && !_InspectionResultsResetCommandValue.IsRequestPending)
            {
                this._InspectionResultsResetCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Reports whether PushImagesToSensor is running; the flag is set and cleared only in that
        /// method.
        /// </summary>
        public bool ImageIOBusy
        {
            get
            {
                return _ImageIOBusy;
            }
        }

        /// <summary>
        /// Push the snap images from ILG or BMP files to the sensor.
        /// </summary>
        /// <param name="imageFileNames">The full paths to the ILG or BMP files.</param>
        /// <param name="validateRequired">Flag to verify the bmp file will be compatible.  Only BMP files should require this, when the GUI is loading the BMP.</param>
        public void PushImagesToSensor(string[] imageFileNames, bool validateRequired)
        {
            // Re-entrant pushes are dropped silently while a push is in progress. The busy flag is
            // cleared on every exit, including when an exception is thrown.
            if (_ImageIOBusy)
                return;
            // Set before the try, so the finally below always clears it once it has been set.
            _ImageIOBusy = true;
            try
            {

            // A null list still reaches the finally, which clears the busy flag and fires the
            // completion event.
            if (imageFileNames == null)
                throw new ArgumentNullException("imageFileNames");

            foreach (var imageFileName in imageFileNames)
            {
                // The extension is matched case-insensitively through ToUpper; for example,
                // "part.ilg" and "PART.ILG" both take this path. Names with other extensions are
                // skipped.
                if (imageFileName.ToUpper().EndsWith(".ILG"))
                {
                    CapturedInspection ilgFile = null;
                    try
                    {
                        // An inspection log file that fails to parse with ArgumentException is
                        // recorded as a runtime error and then skipped. Other exception types
                        // propagate.
                        ilgFile = GetCapturedInspectionFromInspLogFIle(new FileInfo(imageFileName));
                    }
                    catch (ArgumentException ie)
                    {
                        RuntimeError.Register(ErrorLocationType.SERVICE_SENSOR_SESSION, ErrorCodeType.E_DISPLAY_REFRESH_INVALID_CAPTURED_INSPECTION, ie.Message);
                    }
                    if (ilgFile != null)
                    {
                        // Only the image part of the captured buffer is sent: the whole raw buffer
                        // goes with the offset and byte size that mark the image inside it.
                        var imageBytes = ilgFile.CapturedImageBuffer.RawBufferBytes;
                        var imageOffset = (uint)ilgFile.CapturedImageBuffer.ImageOffset;
                        var imageSize = (uint)ilgFile.CapturedImageBuffer.ImageSizeBytes;
                        // The export header at the image offset must validate before anything is
                        // sent, and an empty buffer or zero size is skipped as well.
                        if (ValidateImageExportHeader(imageBytes, imageOffset))
                        {
                            if (imageBytes != null && imageSize > 0)
                            {
                                this.MaintenanceService.SendRawImageToSensor(imageBytes, imageOffset, imageSize);
                            }
                        }
                    }
                }
                else if (imageFileName.ToUpper().EndsWith(".BMP"))
                {
                    // BMP files are checked against the sensor's field of view and pixel format
                    // only when the caller asks for it; otherwise they are sent as they are.
                    if (validateRequired)
                    {
                        if (ValidateBmpFile(imageFileName))
                        {
                            this.MaintenanceService.SendBmpToSensor(imageFileName);
                        }
                    }
                    else
                    {
                        this.MaintenanceService.SendBmpToSensor(imageFileName);
                    }
                }
            }

            }
            finally
            {
                // The flag is cleared and the completion event fired on every exit, including
                // when a send throws.
                _ImageIOBusy = false;
                // Fired even when no file was sent or a send threw, so listeners always get one
                // completion per push that was not dropped.
                this.MaintenanceService.FireEvent_ImageSnapSentCompleted();
            }
        }

        /// <summary>
        /// Returns true only when the BMP matches the sensor's maximum field-of-view size and has 8
        /// bits per pixel. For a sensor with a 640 by 480 maximum, an 8-bit 640 by 480 file passes,
        /// while a 24-bit file of the same size fails.
        /// </summary>
        public bool ValidateBmpFile(string bmpFileName)
        {
            if (this.Sensor == null)
            {
                throw new Exception("Attempt to validatate a BMP file when not fully connected");
            }

           // The file is opened read-only and shared for reading, and the stream is closed when
           // the using block ends.
           using(var fsBmpFile = new FileStream(bmpFileName,FileMode.Open,FileAccess.Read,FileShare.Read))
           {
               var bitmap = new BitmapImage();
               bitmap.BeginInit();
               bitmap.StreamSource = fsBmpFile;
               // With BitmapCacheOption.None the bitmap keeps reading from the stream, so its size
               // and format are read inside the using block, while the stream is still open.
               bitmap.CacheOption = BitmapCacheOption.None;
               bitmap.EndInit();
                // Any mismatch in width, height, or bit depth rejects the file.
                if (bitmap.PixelWidth != this.Sensor.FOVMaximumWidth || bitmap.PixelHeight != this.Sensor.FOVMaximumHeight || bitmap.Format.BitsPerPixel != 8)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
