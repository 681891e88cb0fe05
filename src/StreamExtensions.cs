/*
 * Splits a collection into chunks sized by a byte budget and sends each chunk to a batch producer
 * in order.
 */
using Orleans.Streams;

namespace Telvalor.Techno.Shared;

public static class StreamExtensions
{
    public static async Task OnNextBatchAsync<T>(this IAsyncBatchProducer<T> producer, 
        IReadOnlyCollection<T> items, 
        int itemSize, 
        StreamSequenceToken? token = null,
        int maxBatchSize = 84_996)
    {
        if(itemSize > maxBatchSize)
        {
            throw new ArgumentException("itemSize can not be greater than maxBatchSize");
        }

        // Example: itemSize 100 with the default 84996 gives 849 items per batch. For 2000 items,
        // (2000 + 848) / 849 = 3 batches.
        var itemsInBatch = maxBatchSize / itemSize;
        // The ceiling division is floored at 1, so an empty collection still sends one empty
        // batch.
        var batchesCount = Math.Max(1, (items.Count + itemsInBatch - 1) / itemsInBatch);

        var batchNumber = 0;

        while (batchNumber < batchesCount)
        {
            var batch = items
                .Skip(batchNumber * itemsInBatch)
                .Take(itemsInBatch);

            // Each batch is awaited before the next one is sent, which keeps the batches in order.
            await producer.OnNextBatchAsync(batch, token);

            batchNumber++;
        }
    }
}
