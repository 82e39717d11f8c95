// Stand-in for Java reflection as the app uses it (Java.Lang.Class.ForName/FromType/GetMethod, Java.Lang.Reflect.Method
// .Invoke): the classes it can find are the managed types and android.os.ServiceManager, whose static getService finds a
// hidden system service the host added. Also the boxed Java.Lang.Boolean/Byte and the Java.Nio namespace, which the app
// names in usings only.
namespace Java.Lang
{
    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    public sealed class Class : Object
    {
        private static readonly Dictionary<string, Dictionary<string, Func<Object?[], Object?>>> StaticMethods = new()
        {
            ["android.os.ServiceManager"] = new()
            {
                ["getService"] = args => global::Android.AndroidHost.Current?.GetSystemBinder(args[0]!.ToString()!) as Object
            }
        };

        private readonly string name;
        private readonly Type? type;

        private Class(string name, Type? type)
        {
            this.name = name;
            this.type = type;
        }

        public static Class ForName(string className) => StaticMethods.ContainsKey(className)
            ? new Class(className, null)
            : throw new ClassNotFoundException(className);

        public static Class FromType(Type type) => new(type.FullName!, type);

        internal bool IsInstance(object? value) => type?.IsInstanceOfType(value) == true;

        public Reflect.Method GetMethod(string name, params Class[]? parameterTypes) =>
            StaticMethods.GetValueOrDefault(this.name)?.GetValueOrDefault(name) is { } method
                ? new Reflect.Method(method)
                : throw new Exception($"NoSuchMethodException: {this.name}.{name}");

        public override string ToString() => "class " + name;
    }
}

namespace Java.Lang
{
    public sealed class Boolean : Object
    {
    }

    public sealed class Byte : Object
    {
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly Func<Java.Lang.Object?[], Java.Lang.Object?> invoke;

        internal Method(Func<Java.Lang.Object?[], Java.Lang.Object?> invoke)
        {
            this.invoke = invoke;
        }

        /// <summary>Only static methods are found, so the receiver is not used.</summary>
        public Java.Lang.Object? Invoke(Java.Lang.Object? receiver, params Java.Lang.Object?[]? args) => invoke(args ?? []);
    }
}
