/*
 * Wraps plain actions, with or without a parameter, in MvvmCross commands whose can-execute check
 * always returns true.
 */
using System;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;

namespace ValriVio.Core
{
	[Preserve(AllMembers = true)]
	public class ExtendedMvxCommand : MvxCommand
	{
		public ExtendedMvxCommand(Action execute) : base(execute, s_canExecute)
		{
		}

		/// <summary>
		/// This is one shared static delegate; the generic version gets one per closed type T.
		/// </summary>
		private static readonly Func<bool> s_canExecute = () => true;
	}

	[Preserve(AllMembers = true)]
	public class ExtendedMvxCommand<T> : MvxCommand<T>
	{
		public ExtendedMvxCommand(Action<T> execute) : base(execute, s_canExecute)
		{
		}

		private static readonly Func<T, bool> s_canExecute = arg => true;
	}
}
