/*
 * Async first-in first-out queue that pairs a dataflow BufferBlock, which lets consumers await the
 * next item, with a plain Queue mirror that answers Length, Contains and ToString. Enqueue writes
 * to both under the lock. PeekAsync takes an item out of the block and caches it, and PopAsync
 * returns that cached item or receives a new one, then drops the head of the mirror. Because the
 * mirror is trimmed only on pop, a peeked item still counts in Length until it is popped.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks.Dataflow;

namespace HarmonyCommon;

public class HarmonyQueue<T>
{
    private readonly BufferBlock<T> buffer = new();
    private readonly Queue<T> mirroredQueue = new();
    private readonly object locker = new();
    private T? peekedObject;
    private bool hasPeeked;
    
    public void Enqueue(T item)
    {
        // Null items are dropped without error.
        if (item is null || item.Equals(null)) return;
        
        lock (locker)
        {
            DataflowBlock.Post(buffer, item);
            mirroredQueue.Enqueue(item);
        }
    }
        
    public async Task<T?> PeekAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (!this.hasPeeked)
            {
                // Receiving removes the item from the block, so it is cached here until PopAsync
                // hands it out.
                this.peekedObject = await DataflowBlock.ReceiveAsync(buffer, cancellationToken);
                this.hasPeeked = true;
            }
        }
        catch (TaskCanceledException)
        {
            return default;
        }
        return this.peekedObject;
    }

    public void Clear()
    {
        lock (locker)
        {
            this.peekedObject = default;
            this.hasPeeked = false;
            // Drains whatever is left in the block; the received items are discarded.
            buffer.TryReceiveAll(out var items);
            mirroredQueue.Clear();
        }
    }
        
    public int Length()
    {
        return mirroredQueue.Count;
    }
        
    public async Task<T?> PopAsync(CancellationToken cancellationToken)
    {
        T returnValue;
        try
        {
            // A cancelled wait surfaces as TaskCanceledException and yields default, leaving the
            // mirror and the peek state untouched.
            returnValue = this.hasPeeked ? this.peekedObject! : await DataflowBlock.ReceiveAsync(buffer, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            return default;
        }

        lock (locker)
        {
            mirroredQueue.TryDequeue(out _);
        }

        peekedObject = default;
        hasPeeked = false;
        return returnValue;
    }

    public override string ToString()
    {
        var returnValue = new StringBuilder();
        returnValue.Append('[');
        lock (locker)
        {
            returnValue.Append(string.Join(',',mirroredQueue));
        }
        returnValue.Append(']');
        return returnValue.ToString();
    }
        
    public bool Contains(T item)
    {
        lock (locker)
        {
            return mirroredQueue.Contains(item);
        }
    }
}
