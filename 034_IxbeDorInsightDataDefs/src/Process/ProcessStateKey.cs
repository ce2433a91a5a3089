/*
 * Identifies a process state by pairing a process Guid with a state number. Equals and GetHashCode
 * compare both parts, so two keys built from the same pair match and can serve as hash keys.
 */
using System;

namespace IxbeDor.Insight.DataDefs.Process
{
	public class ProcessStateKey
	{
		private readonly int _stateNumber;
		private Guid _processID;

		public ProcessStateKey(Guid processID, int stateNumber)
		{
			_processID = processID;
			_stateNumber = stateNumber;
		}

		#region Public properties

		public Guid ProcessID
		{
			get
			{
				return _processID;
			}
		}
		public int State
		{
			get
			{
				return _stateNumber;
			}
		}

		#endregion Public properties

		#region Public overrides

		public override string ToString()
		{
			return String.Format("Process: {0}, state: {1}", _processID, _stateNumber);
		}

		public override bool Equals(object obj)
		{
			var objAsPsdk = obj as ProcessStateKey;
			if (objAsPsdk == null)
			{
				return false;
			}

			return (_processID == objAsPsdk.ProcessID && _stateNumber == objAsPsdk.State);
		}

		public override int GetHashCode()
		{
			// XOR of both hashes keeps equal keys hashing alike, as Equals requires, though
			// different pairs may collide.
			return _processID.GetHashCode() ^ _stateNumber.GetHashCode();
		}

		#endregion Public overrides
	}
}
