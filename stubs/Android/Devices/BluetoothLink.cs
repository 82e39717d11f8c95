// Stand-in for an RFCOMM link between the phone and a paired handheld: two connected streams, the app's (the socket's
// InputStream/OutputStream) and the device's. When either end closes, the link is gone: the app's reads fail with an
// IOException, as a Bluetooth socket's do when the device is switched off or out of range.
using System.Threading.Channels;

namespace Android.Devices;

/// <summary>
/// Cross-wires two unbounded channels so each End reads what the other writes, one written chunk's
/// remainder per read at most; closing the link or disposing either stream completes both channels,
/// so reads throw IOException once buffered chunks drain and writes throw "Broken pipe" at once.
/// </summary>
public sealed class BluetoothLink
{
    private readonly Channel<byte[]> toApp = Channel.CreateUnbounded<byte[]>();
    private readonly Channel<byte[]> toDevice = Channel.CreateUnbounded<byte[]>();

    public BluetoothLink()
    {
        AppSide = new End(this, toApp, toDevice);
        DeviceSide = new End(this, toDevice, toApp);
    }

    public Stream AppSide { get; }
    public Stream DeviceSide { get; }
    public bool IsOpen { get; private set; } = true;

    public void Close()
    {
        IsOpen = false;
        toApp.Writer.TryComplete();
        toDevice.Writer.TryComplete();
    }

    private sealed class End(BluetoothLink link, Channel<byte[]> incoming, Channel<byte[]> outgoing) : Stream
    {
        private byte[] pending = [];
        private int offset;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int index, int count) =>
            ReadAsync(buffer, index, count, CancellationToken.None).GetAwaiter().GetResult();

        public override async Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
        {
            if (offset == pending.Length)
            {
                try
                {
                    pending = await incoming.Reader.ReadAsync(cancellationToken);
                    offset = 0;
                }
                catch (ChannelClosedException)
                {
                    throw new IOException("bt socket closed, read return: -1");
                }
            }

            var n = Math.Min(count, pending.Length - offset);
            Array.Copy(pending, offset, buffer, index, n);
            offset += n;
            return n;
        }

        public override void Write(byte[] buffer, int index, int count)
        {
            if (!outgoing.Writer.TryWrite(buffer[index..(index + count)]))
            {
                throw new IOException("Broken pipe");
            }
        }

        public override Task WriteAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
        {
            Write(buffer, index, count);
            return Task.CompletedTask;
        }

        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            Write(buffer.ToArray(), 0, buffer.Length);
            return ValueTask.CompletedTask;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            link.Close();
            base.Dispose(disposing);
        }
    }
}
