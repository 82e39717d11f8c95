// Stand-in for the Java interop types of Mono.Android (Java.Lang, Java.Util, Java.IO, Java.Interop) that the app calls.
namespace Java.Lang
{
    /// <summary>Base of every Java peer; here a plain disposable object.</summary>
    public class Object : Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public sealed class String : Object
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object
    {
        private readonly List<Java.Lang.Object> items;

        public ArrayList(IEnumerable<Java.Lang.Object> items)
        {
            this.items = items.ToList();
        }

        public Java.Lang.Object[] ToArray() => items.ToArray();

        public override string ToString() => $"[{string.Join(", ", items)}]";
    }

    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        /// <summary>Throws IllegalArgumentException for a malformed UUID, as Java does.</summary>
        public static UUID FromString(string name) => Guid.TryParse(name, out var guid)
            ? new UUID(guid)
            : throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);

        public override string ToString() => value.ToString();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Interop
{
    /// <summary>A managed peer of a Java object.</summary>
    public interface IJavaPeerable
    {
    }

    /// <summary>Exports a method to Java (and so to the page script) under the given name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
