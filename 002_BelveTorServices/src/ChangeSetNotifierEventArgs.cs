/*
 * Carries one ChangeSet to event handlers, in a readonly field set only at construction.
 */
using System;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Services
{
    public class ChangeSetNotifierEventArgs : EventArgs
    {
        public readonly ChangeSet NewChangeSet;

        public ChangeSetNotifierEventArgs(ChangeSet newChangeSet)
		{
            NewChangeSet = newChangeSet;
		}
    }
}
