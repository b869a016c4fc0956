/*
 * Declares internal generic delegate types for four-argument actions and for functions taking zero
 * or three arguments.
 */
using System;

namespace Renvaren
{
	delegate void Action<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

	delegate TResult Func<TResult> ();
	delegate TResult Func<T1, T2, T3, TResult> (T1 arg1, T2 arg2, T3 arg3);

}
