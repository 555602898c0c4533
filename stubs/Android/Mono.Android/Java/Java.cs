// Stand-in for Mono.Android's Java.Lang and Java.IO types: the Java peer base, Java exceptions and java.io.File.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java peer type; on plain .NET a peer is an ordinary object.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>java.io.File over a path of this machine.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Makes the file readable by its owner; false when it does not exist.</summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path))
                return false;
            if (!OperatingSystem.IsWindows())
            {
                var mode = System.IO.File.GetUnixFileMode(Path);
                mode = readable ? mode | System.IO.UnixFileMode.UserRead : mode & ~System.IO.UnixFileMode.UserRead;
                System.IO.File.SetUnixFileMode(Path, mode);
            }
            return true;
        }

        public override string ToString() => Path;
    }
}
