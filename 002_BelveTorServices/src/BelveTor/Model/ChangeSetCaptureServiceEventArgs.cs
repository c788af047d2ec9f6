/*
 * Wraps a ChangeSet as event arguments; the constructor stores it in a readonly field and
 * CapturedChangeSet only returns it.
 */
using System;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
public class ChangeSetCaptureServiceEventArgs : EventArgs
{
public ChangeSetCaptureServiceEventArgs(ChangeSet changeSet)
{
_ChangeSet = changeSet;
}

public ChangeSet CapturedChangeSet { get { return _ChangeSet; } }
// Private:
private readonly ChangeSet _ChangeSet;
}
}
