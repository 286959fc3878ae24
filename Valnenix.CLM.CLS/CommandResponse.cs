/*
 * Two serializable value types form a module command exchange. SecurityCommandInvoke pairs module
 * and command ids with untyped arguments. SecurityCommandResponse pairs a ServerErrorCode with
 * untyped results. Both are fixed once constructed.
 */
using System;
using Valnenix.CLM.CLS;
using LannoNex.Diagnostics;

namespace Valnenix.CLM.CLS
{
    [Serializable]
	public struct SecurityCommandResponse
	{
		private Definitions.ServerErrorCode errorCode;
		/// <summary>
		/// Untyped results can be unpacked with Definitions.CrackTypedValueOutOfGenericObject.
		/// </summary>
		private object results;
		public SecurityCommandResponse(Definitions.ServerErrorCode errorCode, object results, bool isAdaptorCapable)
		{
			this.errorCode = errorCode;
			// The third constructor argument is dropped, so it does not affect equality or
			// serialized state.
			this.results = results;
			// isAdaptorCapable is received from the server, but not maintained or used.
		}
		public Definitions.ServerErrorCode ErrorCode
		{
			get { return errorCode; }
		}
		public object Results
		{
			get { return results; }
		}
	}

	[Serializable]
	public struct SecurityCommandInvoke
	{
		private int moduleId;
		/// <summary>
		/// Nothing here checks the ids against the command enums in Definitions.
		/// </summary>
		private int commandId;
		private object arguments;
		public SecurityCommandInvoke(int moduleId, int commandId, object arguments)
		{
			this.moduleId = moduleId;
			this.commandId = commandId;
			this.arguments = arguments;
		}
		public int CommandId
		{
			get { return commandId; }
		}
		public int ModuleId
		{
			get { return moduleId; }
		}
		public object Arguments
		{
			get { return arguments; }
		}
	}
}
