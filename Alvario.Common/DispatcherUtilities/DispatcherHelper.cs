using System;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;

namespace Alvario.Common.DispatcherUtilities
{
	/// <summary>
	/// Provides utility method for the current application <see cref="Dispatcher"/>.
	/// </summary>
	public static class DispatcherHelper
	{
		/// <summary>
		/// Executes the specified <paramref name="invocableAction" />.
		/// </summary>
		/// <param name="dispatcherPriority">A <see cref="DispatcherPriority" /></param>
		/// <param name="invocableAction">A function to invoke at the dispatcher priority. </param>
		/// <param name="ignoreExceptions">Ignores errors while running an action.</param>
		[DebuggerStepThrough]
		public static void BeginInvoke(DispatcherPriority dispatcherPriority, Action invocableAction, bool ignoreExceptions = true)
		{
			// Without an Application or its dispatcher, the action runs synchronously on the
			// calling thread.
			if (Application.Current == null || Application.Current.Dispatcher == null)
			{
				Execute(invocableAction, ignoreExceptions);
				return;
			}

			// Returns at once. The action later runs on the dispatcher thread at the given
			// priority.
			Application.Current?.Dispatcher.BeginInvoke(dispatcherPriority, new Action(() => Execute(invocableAction, ignoreExceptions)));
		}

		/// <summary>
		/// Executes the specified <paramref name="invocableAction" />.
		/// </summary>
		/// <param name="dispatcherPriority">A <see cref="DispatcherPriority" /></param>
		/// <param name="invocableAction">A function to invoke at the dispatcher priority. </param>
		/// <param name="ignoreExceptions">Ignores errors while running an action.</param>
		[DebuggerStepThrough]
		public static void Invoke(DispatcherPriority dispatcherPriority, Action invocableAction, bool ignoreExceptions = true)
		{
			// The same fallback as BeginInvoke. Otherwise the call blocks until the action has run
			// on the dispatcher thread.
			if (Application.Current == null || Application.Current.Dispatcher == null)
			{
				Execute(invocableAction, ignoreExceptions);
				return;
			}

			Application.Current?.Dispatcher.Invoke(dispatcherPriority, new Action(() => Execute(invocableAction, ignoreExceptions)));
		}

		[DebuggerStepThrough]
		private static void Execute(Action invocableAction, bool ignoreExceptions)
		{
			// When true, exceptions are written to the console and swallowed. When false, they
			// reach the caller, or the dispatcher for BeginInvoke.
			if (ignoreExceptions)
			{
				try
				{
					invocableAction();
				}
				catch (Exception caughtException)
				{
					// ignore errors while using application shutdown
					System.Console.WriteLine(caughtException);
					return;
				}
			}
			else
			{
				invocableAction();
			}
		}
	}
}
