/*
 * Writes a minidump of a chosen process to a file through dbghelp's MiniDumpWriteDump. Callers set
 * TargetProcess and OutputPath before calling Run. The dump includes the process's private
 * read-write memory, and any failure, from creating the file through the native call, is caught
 * and reported as Fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Elvilia.Office.Diagnostics.Memory
{
    public class MemoryDumpTest : TestBase
    {
        /// <summary>
        /// Must be set before Run; if it is null, the call throws after the file already exists,
        /// and the catch reports Fail.
        /// </summary>
        public Process TargetProcess { get; set; }
        public string OutputPath { get; set; }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the native error code after a false
        /// return.
        /// </summary>
        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(
            IntPtr hProcess,
            int ProcessId,
            SafeHandle hFile,
            MINIDUMP_TYPE DumpType,
            IntPtr ExceptionParam,
            IntPtr UserStreamParam,
            IntPtr CallbackParam);

        public override void Run()
        {
            // Using files and handles to dump the memory maximizes the amount
            // of memory available for the dump file. The dump is written in pages,
            // thus eliminating the need to have the entire 800 mb in memory.
            try
            {
                // File.Create overwrites any existing file at OutputPath; a null or invalid path
                // throws straight into the catch.
                using (var fileStream = File.Create(OutputPath))
                {
                    var fileStreamSafeHandle = fileStream.SafeFileHandle;
                    if (fileStreamSafeHandle == null)
                    {
                        throw new InvalidOperationException("fileStream.SafeFileHandle was null");
                    }

                    // Passing the SafeHandle keeps the file handle alive during the native call;
                    // TargetProcess.Handle throws if the process has exited or can't be opened,
                    // which ends in Fail.
                    var isSuccessfulDump = MiniDumpWriteDump(
                        TargetProcess.Handle,
                        TargetProcess.Id,
                        fileStreamSafeHandle,
                        MINIDUMP_TYPE.MiniDumpWithPrivateReadWriteMemory,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero);

                    if (!isSuccessfulDump)
                    {
                        throw new IOException(string.Format("MiniDumpWriteDump failed. Error code: {0}",
                            Marshal.GetLastWin32Error()));
                    }

                    UpdateStatus("Created dump at \"{0}\"", OutputPath);
                    Result = TestResult.Pass;
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(TestResult.Fail,
                    "Could not create dump for path \"{0}\". Exception: {1}",
                    OutputPath,
                    ex);
                Result = TestResult.Fail;
            }
        }

        /// <summary>
        /// These flag values mirror dbghelp's MINIDUMP_TYPE and are powers of two, so they can be
        /// combined; only MiniDumpWithPrivateReadWriteMemory is used here.
        /// </summary>
        private enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0,
            MiniDumpWithDataSegs = 1,
            MiniDumpWithFullMemory = 2,
            MiniDumpWithHandleData = 4,
            MiniDumpFilterMemory = 8,
            MiniDumpScanMemory = 16,
            MiniDumpWithUnloadedModules = 32,
            MiniDumpWithIndirectlyReferencedMemory = 64,
            MiniDumpFilterModulePaths = 128,
            MiniDumpWithProcessThreadData = 256,
            MiniDumpWithPrivateReadWriteMemory = 512,
            MiniDumpWithoutOptionalData = 1024,
            MiniDumpWithFullMemoryInfo = 2048,
            MiniDumpWithThreadInfo = 4096,
            MiniDumpWithCodeSegs = 8192
        }
    }
}
