using System.Runtime.InteropServices;

namespace VALSANO
{
	public static class ExecutionState
	{
		public const uint ES_SYSTEM_REQUIRED = 0x00000001;
		public const uint ES_CONTINUOUS = 0x80000000;
	}
	public static class Native
	{
		[DllImport("kernel32.dll")]
		public static extern uint SetThreadExecutionState(uint esFlags);
	}
}
