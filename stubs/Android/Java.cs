// Stand-in for the Java side of Mono.Android (the Android host, not available here): Java.Lang.Object
// and the few Java classes the Android head names. There is no Java VM: these are plain .NET objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every host object. A Java boxed number (made by the int conversions) carries its value.</summary>
    public class Object : IJavaObject
    {
        private readonly object boxed;

        public Object()
        {
        }

        private Object(object boxed)
        {
            this.boxed = boxed;
        }

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Does nothing here, whereas in Mono.Android disposing drops the reference to the Java
        /// peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(int value) => new Object(value);

        public static explicit operator int(Object value) => (int)value.boxed;

        public override string ToString() => boxed?.ToString() ?? base.ToString();
    }

    /// <summary>A Java class: its name is the one given in the component attribute (Name = ...), else the .NET name.</summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
            var named = type.GetCustomAttributes(true).OfType<Android.App.IComponentName>().FirstOrDefault();
            Name = string.IsNullOrEmpty(named?.Name) ? type.FullName : named.Name;
        }

        public string Name { get; }

        internal Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public void Run() => action();
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class InterruptedException : Exception
    {
    }

    public static class Long
    {
        public static int Signum(long value) => Math.Sign(value);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            path = pathname;
        }

        public File(File parent, string child)
        {
            path = System.IO.Path.Combine(parent.path, child);
        }

        public static string Separator => System.IO.Path.DirectorySeparatorChar.ToString();

        public string AbsolutePath => System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(Environment.CurrentDirectory, path);

        /// <summary>
        /// GetFullPath only tidies the path and does not follow symbolic links, as Java's canonical
        /// path does.
        /// </summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(path);

        public override string ToString() => path;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly System.IO.FileStream stream;

        public FileOutputStream(File file)
        {
            stream = new System.IO.FileStream(file.AbsolutePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        }

        public void Write(byte[] buffer, int byteOffset, int byteCount) => stream.Write(buffer, byteOffset, byteCount);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Dispose();
        }
    }
}

namespace Java.Util
{
    public interface IComparator : IJavaObject
    {
        int Compare(Java.Lang.Object o1, Java.Lang.Object o2);
    }

    public class ArrayList : Java.Lang.Object
    {
        private readonly List<Java.Lang.Object> items;

        public ArrayList()
        {
            items = new List<Java.Lang.Object>();
        }

        internal ArrayList(IEnumerable<Java.Lang.Object> items)
        {
            this.items = items.ToList();
        }

        public bool IsEmpty => items.Count == 0;

        public Java.Lang.Object[] ToArray() => items.ToArray();
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor : IJavaObject
    {
        void Execute(Java.Lang.IRunnable command);
    }
}

namespace Java.Nio.FileNio.Attributes
{
    public interface IFileAttribute : IJavaObject
    {
    }
}
