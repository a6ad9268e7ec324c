using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;

namespace Calsaria.Support.IO
{
    /// <summary>
    /// Abstract class to make it easy to add wrappers around native dlls.
    /// </summary>
    public abstract class NativeDllWrapper
    {
        protected static class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);
        }

        private IntPtr _dllPointer;

        /// <summary>
        /// Constructor that loads a dll automatically.
        /// </summary>
        /// <param name="dllPath"></param>
        public NativeDllWrapper(string dllPath)
        {
            DllPath = dllPath;
            LoadDll(dllPath);
        }

        /// <summary>
        /// Path to loaded dll
        /// </summary>
        public string DllPath { get; private set; }

        /// <summary>
        /// Method to load all dll methods, inheriting classes must override this.
        /// </summary>
        /// <param name="dllPointer">pointer returned by NativeMethods.LoadLibrary</param>
        public abstract void LoadMethods(IntPtr dllPointer);

        /// <summary>
        /// Method to release all dll methods, inheriting classes must override this.
        /// </summary>
        public abstract void FreeMethods();
      
        /// <summary>
        /// Generic method to load a dll
        /// </summary>
        /// <param name="dllPath">Path to the .dll</param>
        private void LoadDll(string dllPath)
        {
            if (!File.Exists(dllPath))
                throw new FileNotFoundException("Cannot load dll from path: " + dllPath);

            _dllPointer = NativeMethods.LoadLibrary(dllPath);
            try
            {
                LoadMethods(_dllPointer);
            }
            catch
            {
                // No instance exists to call FreeDll, so the library is released here.
                NativeMethods.FreeLibrary(_dllPointer);
                throw;
            }
        }



        /// <summary>
        /// Unloads a dll and frees memory
        /// </summary>
        public void FreeDll()
        {
            FreeMethods();
            NativeMethods.FreeLibrary(_dllPointer);
        }

        /// <summary>
        /// Reads a function from a dll and returns a delegate for it
        /// </summary>
        /// <param name="ptr">Pointer to dll returned by NativeMethods.LoadLibrary</param>
        /// <param name="procedureName">Name of the procedure to load</param>
        /// <param name="t">Type of the delegate function</param>
        protected Delegate GetDelegate(IntPtr ptr, string procedureName, Type t)
        {
            IntPtr procAddr = NativeMethods.GetProcAddress(ptr, procedureName);
            return Marshal.GetDelegateForFunctionPointer(procAddr, t);
        }
    }
}
