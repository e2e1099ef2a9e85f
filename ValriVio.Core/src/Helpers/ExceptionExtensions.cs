using System;
using System.Linq;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class ExceptionExtensions
	{
		/// <summary>
		/// True for an OperationCanceledException (TaskCanceledException derives from it), and for
		/// an AggregateException, as thrown by Task.Wait, whose inner exceptions are all
		/// cancellations.
		/// </summary>
		public static bool IsTaskCancellation(this Exception self)
		{
			switch (self)
			{
				case OperationCanceledException _:
					return true;
				case AggregateException aggregate:
					var inner = aggregate.Flatten().InnerExceptions;
					return inner.Count > 0 && inner.All(next => next.IsTaskCancellation());
				default:
					return false;
			}
		}
	}
}
