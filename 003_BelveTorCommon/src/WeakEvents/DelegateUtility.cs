using System;

namespace BelveTor.Common.WeakEvents
{
    public static class DelegateUtility
    {
        /// <summary>
        /// Returns null when source is null or the result is not a T.
        /// </summary>
        public static T Cast<T>(Delegate source)
            where T : class
        {
            return Cast(source, typeof(T)) as T;
        }

        /// <summary>
        /// We don't just assume casting is OK. Casting has to be explicit because in some cases, it's not.
        /// 
        /// More specifically, Delegate.CreateDelegate closes over both Target and Method.
        /// When a delegate is multicast, and then cast, two problems occur:
        /// 1) We end up only casting the final delegate in the chain, because we only
        ///    look at the top-level Target & Method.  In effect, all other delegates
        ///    are lost and don't fire.
        /// 2) We later call Combine() on the target delegates, which forces a clone of one of the delegates.
        ///    The clones have two methods bound:
        ///     * The multicast method itself on the new cloned delegate
        ///     * The method to use in the body of the multicast
        ///    This leads eventually to an ArgumentException, because the clone's method doesn't
        ///    match the the type to cast to.
        /// Therefore each delegate of the invocation list is cast on its own.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Delegate Cast(Delegate source, Type type)
        {
            if (source == null)
                return null;

            // A delegate with no combined targets has one entry and needs no Combine.
            Delegate[] delegates = source.GetInvocationList();
            if (delegates.Length == 1)
                return Delegate.CreateDelegate(type,
                                               delegates[0].Target, delegates[0].Method);

            Delegate[] delegatesDest = new Delegate[delegates.Length];
            // Throws ArgumentException when a method's signature does not fit type. Action<object,
            // PropertyChangedEventArgs> to PropertyChangedEventHandler works because the
            // parameters match. For a lambda, Target is its closure object.
            for (int nDelegate = 0; nDelegate < delegates.Length; nDelegate++)
                delegatesDest[nDelegate] = Delegate.CreateDelegate(type,
                                                                   delegates[nDelegate].Target, delegates[nDelegate].Method);
            // Combine keeps the invocation order.
            return Delegate.Combine(delegatesDest);
        }
    }
}
