/*
 * Extension helpers for Orleans streams. They get a stream by namespace and id, then attach an
 * observer without piling up extra subscriptions, or drop every subscription handle the stream
 * returns. Each operation has a Guid-keyed overload and a string-keyed overload. The subscribe
 * methods also come in single-item and batch observer forms, and all four variants share the same
 * logic.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Orleans.Streams;

namespace Telvalor.Techno.Shared
{
    public static class Helpers
    {
        /// <summary>
        /// Returns the stream so the caller can keep using it after the observer is attached.
        /// </summary>
        public static async Task<IAsyncStream<T>> GetStreamAndSingleSubscribe<T>(this IStreamProvider provider, Guid streamId,
        string streamNamespace, IAsyncObserver<T> observer)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            // If the stream already has handles, the first one is resumed with the new observer
            // instead of adding another subscription. Any other handles are left alone. A new
            // subscription is made only when there are none.
            if (handles is not null && handles.Any())
                await handles.First().ResumeAsync(observer);
            else
                await stream.SubscribeAsync(observer);

            return stream;
        }

        /// <summary>
        /// Same resume-or-subscribe logic as the Guid version, with the stream id given as a
        /// string.
        /// </summary>
        public static async Task<IAsyncStream<T>> GetStreamAndSingleSubscribe<T>(this IStreamProvider provider, string streamId,
        string streamNamespace, IAsyncObserver<T> observer)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            if (handles is not null && handles.Any())
                await handles.First().ResumeAsync(observer);
            else
                await stream.SubscribeAsync(observer);

            return stream;
        }

        /// <summary>
        /// The batch observer overloads follow the same resume-or-subscribe rule as the single-item
        /// ones.
        /// </summary>
        public static async Task<IAsyncStream<T>> GetStreamAndSingleSubscribe<T>(this IStreamProvider provider, Guid streamId,
        string streamNamespace, IAsyncBatchObserver<T> observer)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            if (handles is not null && handles.Any())
                await handles.First().ResumeAsync(observer);
            else
                await stream.SubscribeAsync(observer);

            return stream;
        }

        public static async Task<IAsyncStream<T>> GetStreamAndSingleSubscribe<T>(this IStreamProvider provider, string streamId,
        string streamNamespace, IAsyncBatchObserver<T> observer)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            if (handles is not null && handles.Any())
                await handles.First().ResumeAsync(observer);
            else
                await stream.SubscribeAsync(observer);

            return stream;
        }

        /// <summary>
        /// Unsubscribes each handle in turn, awaiting each call before the next. Afterwards, the
        /// GetStreamAndSingleSubscribe helpers will make a fresh subscription.
        /// </summary>
        public static async Task UnSubscribeFromAll<T>(this IStreamProvider provider, string streamId, string streamNamespace)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            foreach (var subscriptionHandle in handles)
            {
                await subscriptionHandle.UnsubscribeAsync();
            }
        }

        public static async Task UnSubscribeFromAll<T>(this IStreamProvider provider, Guid streamId, string streamNamespace)
        {
            var stream = provider.GetStream<T>(StreamId.Create(streamNamespace, streamId));
            var handles = await stream.GetAllSubscriptionHandles();

            foreach (var subscriptionHandle in handles)
            {
                await subscriptionHandle.UnsubscribeAsync();
            }
        }
    }
}
