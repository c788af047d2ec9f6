/*
 * A disposable wrapper that runs the given action on the first Dispose only. Later Dispose calls
 * do nothing, and a null action is allowed.
 */
using System;

namespace BelveTor.Common.WeakEvents
{
	public sealed class Scope : IDisposable
	{
		private System.Action m_fnDispose;

		public static Scope Create(System.Action fnDispose)
		{
			return new Scope(fnDispose);
		}
		
		private Scope(System.Action fnDispose)
		{
			m_fnDispose = fnDispose;
		}

		public void Dispose()
		{
			if (m_fnDispose != null)
			{
				m_fnDispose();
				m_fnDispose = null;
			}
		}
	}
}
