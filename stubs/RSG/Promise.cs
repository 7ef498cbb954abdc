// Stand-in for RSG C-Sharp-Promise v1.3.0 (namespace RSG): the non-generic promise, written from
// the game's callers. Handlers run synchronously; a handler attached to a settled promise runs at
// once. Catch runs its handler and passes the rejection on. Rejections are dropped silently unless
// Done is used.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>The state of a promise.</summary>
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    /// <summary>A promise that completes without a value.</summary>
    public interface IPromise
    {
        IPromise Then(Action onResolved);

        IPromise Then(Func<IPromise> onResolved);

        IPromise<TConverted> Then<TConverted>(Func<IPromise<TConverted>> onResolved);

        /// <summary>Runs the handler on rejection; the returned promise is rejected again.</summary>
        IPromise Catch(Action<Exception> onRejected);

        /// <summary>Ends the chain: a rejection, or an exception from the handler, is reported.</summary>
        void Done(Action onResolved);
    }

    /// <summary>A promise that completes without a value.</summary>
    public class Promise : IPromise
    {
        private readonly List<KeyValuePair<Action, Action<Exception>>> _handlers =
            new List<KeyValuePair<Action, Action<Exception>>>();

        private Exception _error;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action, Action<Exception>> resolver) : this()
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                if (CurState != PromiseState.Pending)
                {
                    throw;
                }

                Reject(ex);
            }
        }

        public PromiseState CurState { get; private set; }

        public static IPromise Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception ex)
        {
            var promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        public void Resolve()
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException(
                    "Attempt to resolve a promise that is already in state: " + CurState);
            }

            CurState = PromiseState.Resolved;
            RunHandlers();
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException(
                    "Attempt to reject a promise that is already in state: " + CurState);
            }

            _error = ex;
            CurState = PromiseState.Rejected;
            RunHandlers();
        }

        public IPromise Then(Action onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                try
                {
                    onResolved();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }

                result.Resolve();
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                try
                {
                    Forward(onResolved(), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            }, result.Reject);
            return result;
        }

        public IPromise<TConverted> Then<TConverted>(Func<IPromise<TConverted>> onResolved)
        {
            var result = new Promise<TConverted>();
            Subscribe(() =>
            {
                try
                {
                    Promise<TConverted>.Forward(onResolved(), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            }, result.Reject);
            return result;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(result.Resolve, ex =>
            {
                try
                {
                    onRejected(ex);
                }
                catch (Exception handlerEx)
                {
                    result.Reject(handlerEx);
                    return;
                }

                result.Reject(ex);
            });
            return result;
        }

        public void Done(Action onResolved)
        {
            Subscribe(() =>
            {
                try
                {
                    onResolved();
                }
                catch (Exception ex)
                {
                    ReportUnhandled(ex);
                }
            }, ReportUnhandled);
        }

        /// <summary>Settles target as source settles. A null source throws (caught by the caller).</summary>
        internal static void Forward(IPromise source, Promise target)
        {
            if (source == null)
            {
                throw new NullReferenceException("A promise handler returned null.");
            }

            source.Then(target.Resolve);
            source.Catch(target.Reject);
        }

        /// <summary>What Done does with a rejection nobody handles: it is written to standard error.</summary>
        internal static void ReportUnhandled(Exception ex)
        {
            // Unlike RSG, where Done passes an unhandled rejection to the static
            // Promise.UnhandledException event, this stub has no such event and only writes the
            // exception to standard error.
            Console.Error.WriteLine("[RSG] Unhandled promise rejection: {0}", ex);
        }

        private void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            switch (CurState)
            {
                case PromiseState.Resolved:
                    onResolved();
                    break;
                case PromiseState.Rejected:
                    onRejected(_error);
                    break;
                default:
                    _handlers.Add(new KeyValuePair<Action, Action<Exception>>(onResolved, onRejected));
                    break;
            }
        }

        private void RunHandlers()
        {
            var handlers = _handlers.ToArray();
            _handlers.Clear();
            foreach (var handler in handlers)
            {
                if (CurState == PromiseState.Resolved)
                {
                    handler.Key();
                }
                else
                {
                    handler.Value(_error);
                }
            }
        }
    }
}
