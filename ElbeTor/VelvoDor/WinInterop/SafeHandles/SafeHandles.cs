/*
 * SafeHandle subclasses tie raw Win32 handles to the native call that frees them: LsaFreeMemory,
 * LsaClose, LsaFreeReturnBuffer, CloseHandle, RegCloseKey or UnmapViewOfFile. The runtime then
 * runs that call once, on Dispose or finalisation. Every class derives from
 * SafeHandleZeroOrMinusOneIsInvalid, so a handle of 0 or -1 counts as invalid and its release is
 * never invoked. The private or public parameterless constructors let P/Invoke marshalling create
 * instances for returned handles. The IntPtr constructors wrap a handle that already exists.
 */
namespace ElbeTor.VelvoDor.WinInterop.SafeHandles
{
    using System;
    using Microsoft.Win32.SafeHandles;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    internal class SafeLsaMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static SafeLsaMemoryHandle InvalidHandle
        {
            // Each read builds a new wrapper around a zero handle. IsInvalid is true for it, so
            // ReleaseHandle never runs.
            get { return new SafeLsaMemoryHandle(IntPtr.Zero); }
        }
        private SafeLsaMemoryHandle()
            : base(true)
        { }

        public SafeLsaMemoryHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // LsaFreeMemory returns an NTSTATUS, and only 0 counts as success. Returning false
            // reports a failed release to the runtime.
            return NativeCode.LsaFreeMemory(this.handle) == 0;
        }
    }

    internal class SafeLsaPolicyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static SafeLsaPolicyHandle InvalidHandle
        {
            get { return new SafeLsaPolicyHandle(IntPtr.Zero); }
        }
        private SafeLsaPolicyHandle()
            : base(true)
        { }

        public SafeLsaPolicyHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // LsaClose likewise reports success as an NTSTATUS of 0.
            return NativeCode.LsaClose(this.handle) == 0;
        }
    }

    internal class SafeLsaReturnBufferHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static SafeLsaReturnBufferHandle InvalidHandle
        {
            get { return new SafeLsaReturnBufferHandle(IntPtr.Zero); }
        }
        private SafeLsaReturnBufferHandle()
            : base(true)
        { }

        public SafeLsaReturnBufferHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // Here any non-negative NTSTATUS counts as success, unlike the equality-to-zero checks
            // of the two LSA classes above.
            return NativeCode.LsaFreeReturnBuffer(this.handle) >= 0;
        }
    }

    internal class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static SafeProcessHandle InvalidHandle
        {
            get { return new SafeProcessHandle(IntPtr.Zero); }
        }
        private SafeProcessHandle()
            : base(true)
        { }

        public SafeProcessHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeCode.CloseHandle(this.handle);
        }
    }

    internal class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Declared locally for this class alone. The reliability contract lets the runtime call it
        /// from ReleaseHandle's constrained execution region, and SuppressUnmanagedCodeSecurity
        /// skips the per-call security stack walk.
        /// </summary>
        [System.Security.SuppressUnmanagedCodeSecurity]
        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public SafeRegistryHandle()
            : base(true)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public SafeRegistryHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            this.SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            // RegCloseKey returns 0 on success, so any error code reports a failed release.
            return (RegCloseKey(this.handle) == 0);
        }
    }

    internal class SafeThreadHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Unlike the other process-style wrappers, this class has no InvalidHandle property.
        /// Instances come from marshalling or from the IntPtr constructor.
        /// </summary>
        private SafeThreadHandle()
            : base(true)
        { }

        public SafeThreadHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeCode.CloseHandle(this.handle);
        }
    }

    internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static SafeTokenHandle InvalidHandle
        {
            get { return new SafeTokenHandle(IntPtr.Zero); }
        }
        private SafeTokenHandle()
            : base(true)
        { }

        public SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeCode.CloseHandle(this.handle);
        }
    }

    internal class SafeViewOfFileHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public SafeViewOfFileHandle()
            : base(true)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public SafeViewOfFileHandle(IntPtr handle, bool ownsHandle) : 
            base(ownsHandle)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            if (NativeCode.UnmapViewOfFile(this.handle))
            {
                // Clears the field once the view is unmapped, so the stored address no longer
                // points at the released view.
                this.handle = IntPtr.Zero;
                return true;
            }
            return false;
        }
    }
}
