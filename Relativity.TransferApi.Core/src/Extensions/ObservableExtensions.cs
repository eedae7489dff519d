/*
 * Runs an async callback for each element of an observable and returns the subscription; disposing
 * it stops further callbacks. SelectMany starts each callback's task as its element arrives, so
 * callbacks for quick successive elements can overlap rather than run one after another.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class ObservableExtensions
	{
		/// <summary>
		/// Ignores the element value; a faulted task becomes OnError and ends the subscription, and
		/// without a handler the error goes to Rx's default error handling.
		/// </summary>
		public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<Task> asyncAction, Action<System.Exception> handler = null)
			=> handler == null
				? source.SelectMany(async t => { await asyncAction().ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { })
				: source.SelectMany(async t => { await asyncAction().ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { }, handler);

		public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> asyncAction, Action<System.Exception> handler = null)
			=> handler == null
				? source.SelectMany(async t => { await asyncAction(t).ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { })
				: source.SelectMany(async t => { await asyncAction(t).ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { }, handler);

		/// <summary>
		/// onCompleted runs only after the source completes and every started onNext task has
		/// finished.
		/// </summary>
		public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNext, Action onCompleted, Action<System.Exception> onError = null)
			=> onError == null
				? source.SelectMany(async t => { await onNext(t).ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { }, onCompleted)
				: source.SelectMany(async t => { await onNext(t).ConfigureAwait(false); return Unit.Default; }).Subscribe(_ => { }, onError, onCompleted);
	}
}
