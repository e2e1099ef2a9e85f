using System.Diagnostics;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class TaskExtensions
	{
		/// <summary>
		/// Lets a task run on without waiting for it. Its exception is observed and written to the
		/// debug output, so it never reaches the caller.
		/// </summary>
		public static void DiscardTask(this Task task)
		{
			task?.ContinueWith(t => Debug.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
