/*
 * Declares two contracts: a loader that opens a native library by file name, looks up function
 * addresses and frees it, plus a disposable, reference-counted native handle.
 */
using System.Runtime;
using System;

namespace DynamicInterop
{
    public interface IDynamicLibraryLoader
    {
        IntPtr LoadLibrary(string filename);
        string GetLastError();
        bool FreeLibrary(IntPtr handle);
        IntPtr GetFunctionAddress(IntPtr hModule, string lpProcName);
    }

    public interface INativeHandle : IDisposable
    {
        IntPtr GetHandle();
        void AddRef();
        void Release();
    }
}
