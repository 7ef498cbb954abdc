// Stand-in for RSG C-Sharp-Promise v1.3.0 (namespace RSG): the promise of a value, written from the
// game's callers. Same rules as Promise: synchronous handlers, Catch passes the rejection on, an
// exception thrown in a handler rejects the chained promise.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>A promise that completes with a value of type T.</summary>
    public interface IPromise<T>
    {
        /// <summary>Runs the action with the value; the returned promise resolves with the same value.</summary>
        IPromise<T> Then(Action<T> onResolved);

        IPromise Then(Func<T, IPromise> onResolved);

        IPromise<TConverted> Then<TConverted>(Func<T, IPromise<TConverted>> onResolved);

        /// <summary>Transforms the value.</summary>
        IPromise<TConverted> Then<TConverted>(Func<T, TConverted> transform);

        /// <summary>Resolves with every value once all the promises returned by chain resolve.</summary>
        IPromise<IEnumerable<TConverted>> ThenAll<TConverted>(Func<T, IEnumerable<IPromise<TConverted>>> chain);

        /// <summary>Runs the handler on rejection; the returned promise is rejected again.</summary>
        IPromise<T> Catch(Action<Exception> onRejected);

        /// <summary>Runs the action however this promise settles; the returned promise settles as this one.</summary>
        IPromise<T> Finally(Action onComplete);

        /// <summary>Runs the function however this promise settles; the returned promise follows its promise.</summary>
        IPromise Finally(Func<IPromise> onComplete);
    }

    /// <summary>A promise that completes with a value of type T.</summary>
    public class Promise<T> : IPromise<T>
    {
        private readonly List<KeyValuePair<Action<T>, Action<Exception>>> _handlers =
            new List<KeyValuePair<Action<T>, Action<Exception>>>();

        private T _value;
        private Exception _error;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action<T>, Action<Exception>> resolver) : this()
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

        public static IPromise<T> Resolved(T value)
        {
            var promise = new Promise<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var promise = new Promise<T>();
            promise.Reject(ex);
            return promise;
        }

        public void Resolve(T value)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException(
                    "Attempt to resolve a promise that is already in state: " + CurState);
            }

            _value = value;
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

        public IPromise<T> Then(Action<T> onResolved)
        {
            var result = new Promise<T>();
            Subscribe(value =>
            {
                try
                {
                    onResolved(value);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }

                result.Resolve(value);
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(value =>
            {
                try
                {
                    Promise.Forward(onResolved(value), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            }, result.Reject);
            return result;
        }

        public IPromise<TConverted> Then<TConverted>(Func<T, IPromise<TConverted>> onResolved)
        {
            var result = new Promise<TConverted>();
            Subscribe(value =>
            {
                try
                {
                    Promise<TConverted>.Forward(onResolved(value), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            }, result.Reject);
            return result;
        }

        public IPromise<TConverted> Then<TConverted>(Func<T, TConverted> transform)
        {
            var result = new Promise<TConverted>();
            Subscribe(value =>
            {
                TConverted converted;
                try
                {
                    converted = transform(value);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }

                result.Resolve(converted);
            }, result.Reject);
            return result;
        }

        public IPromise<IEnumerable<TConverted>> ThenAll<TConverted>(
            Func<T, IEnumerable<IPromise<TConverted>>> chain)
        {
            return Then(value => Promise<TConverted>.All(chain(value)));
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var result = new Promise<T>();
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

        public IPromise<T> Finally(Action onComplete)
        {
            var result = new Promise<T>();
            Subscribe(value =>
            {
                try
                {
                    onComplete();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }

                result.Resolve(value);
            }, error =>
            {
                try
                {
                    onComplete();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }

                result.Reject(error);
            });
            return result;
        }

        public IPromise Finally(Func<IPromise> onComplete)
        {
            var result = new Promise();
            Action run = () =>
            {
                try
                {
                    Promise.Forward(onComplete(), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            };
            Subscribe(value => run(), error => run());
            return result;
        }

        /// <summary>Settles target as source settles. A null source throws (caught by the caller).</summary>
        internal static void Forward(IPromise<T> source, Promise<T> target)
        {
            if (source == null)
            {
                throw new NullReferenceException("A promise handler returned null.");
            }

            source.Then(target.Resolve);
            source.Catch(target.Reject);
        }

        /// <summary>Resolves with the values in order once all resolve; rejects with the first rejection.</summary>
        private static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            // In RSG, Promise<T>.All is public and can be called directly. In this stub it is
            // private and is reached only through ThenAll.
            var list = new List<IPromise<T>>(promises);
            var values = new T[list.Count];
            var result = new Promise<IEnumerable<T>>();
            var remaining = list.Count;
            if (remaining == 0)
            {
                result.Resolve(values);
                return result;
            }

            for (var i = 0; i < list.Count; i++)
            {
                var index = i;
                list[i].Then(value =>
                {
                    values[index] = value;
                    remaining--;
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(values);
                    }
                });
                list[i].Catch(ex =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }

            return result;
        }

        private void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            switch (CurState)
            {
                case PromiseState.Resolved:
                    onResolved(_value);
                    break;
                case PromiseState.Rejected:
                    onRejected(_error);
                    break;
                default:
                    _handlers.Add(new KeyValuePair<Action<T>, Action<Exception>>(onResolved, onRejected));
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
                    handler.Key(_value);
                }
                else
                {
                    handler.Value(_error);
                }
            }
        }
    }
}
