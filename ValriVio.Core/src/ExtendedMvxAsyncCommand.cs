/*
 * Adapts task-returning delegates, with or without a parameter, to MvvmCross commands that can
 * always execute.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using ValriVio.Core.Helpers;

namespace ValriVio.Core
{
	[Preserve(AllMembers = true)]
	public class ExtendedMvxAsyncCommand : MvxCommand
	{
		/// <summary>
		/// The delegate's task is handed to DiscardTask instead of being awaited, so Execute
		/// returns as soon as the delegate reaches its first incomplete await.
		/// </summary>
		public ExtendedMvxAsyncCommand(Func<Task> execute) : base(() => execute().DiscardTask(), s_canExecute)
		{
		}

		private static readonly Func<bool> s_canExecute = () => true;
	}

	[Preserve(AllMembers = true)]
	public class ExtendedMvxAsyncCommand<T> : MvxCommand<T>
	{
		public ExtendedMvxAsyncCommand(Func<T, Task> execute) : base(arg => execute(arg).DiscardTask(), s_canExecute)
		{
		}

		private static readonly Func<T, bool> s_canExecute = arg => true;
	}
}
