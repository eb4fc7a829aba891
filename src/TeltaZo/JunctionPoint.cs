/*
 * Creates, removes and reads NTFS directory junctions by sending mount-point reparse data to a
 * directory handle through DeviceIoControl. Create, Delete and GetTarget each open the link itself
 * with OpenReparsePoint. Create and Delete marshal a REPARSE_DATA_BUFFER into unmanaged memory,
 * InternalGetTarget reads one back, and each frees that memory in a finally block. Win32 failures
 * become IOException through ThrowLastWin32Error, which reads the thread's last error, so it has
 * to run right after the failing call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;
using BelleLio;

namespace TeltaZo {
	/// <summary>
	/// 快捷方式
	/// </summary>
	public static class JunctionPoint {
		/// <summary>
		/// These mirror Win32 values. The methods below use the control codes, the mount-point
		/// tag and ERROR_NOT_A_REPARSE_POINT; the other error codes go unused.
		/// </summary>
		private const int ERROR_NOT_A_REPARSE_POINT = 4390; // from winerror.h
		private const int ERROR_REPARSE_ATTRIBUTE_CONFLICT = 4391;
		private const int ERROR_INVALID_REPARSE_DATA = 4392;
		private const int ERROR_REPARSE_TAG_INVALID = 4393;
		private const int ERROR_REPARSE_TAG_MISMATCH = 4394;
		private const int FSCTL_SET_REPARSE_POINT = 0x000900A4;
		private const int FSCTL_GET_REPARSE_POINT = 0x000900A8;
		private const int FSCTL_DELETE_REPARSE_POINT = 0x000900AC;
		private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
		private const string NonInterpretedPathPrefix = @"\??\";

		/// <summary>
		/// SetLastError = true lets Marshal.GetLastWin32Error read the failure code after each
		/// call; without it the error checks below would see a stale value.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true, CharSet = CharSet.Auto)]
		static extern bool DeviceIoControl(IntPtr hDevice, uint ioControlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr CreateFile(string fileName, EFileAccess desiredAccess, EFileShare shareMode, IntPtr securityAttributes, ECreationDisposition creationDisposition, EFileAttributes flagsAndAttributes, IntPtr templateFile);

		/// <summary>
		/// Creates a junction point from the specified directory to the specified target directory.
		/// </summary>
		/// <remarks>
		/// Only works on NTFS.
		/// </remarks>
		/// <param name="junctionPoint">The junction point path</param>
		/// <param name="targetDir">The path to the target directory</param>
		/// <param name="overwrite">If true overwrites an existing reparse point or empty directory</param>
		public static void Create(string junctionPoint, string targetDir, bool overwrite) {
			// The target is made absolute so the stored substitute name is a full path rather than
			// one relative to the current directory.
			targetDir = Path.GetFullPath(targetDir);

			if (!Directory.Exists(targetDir))
				throw new IOException(AssemblySite.RebuildVector(13852));

			// An existing directory is reused only when overwrite is true. Otherwise a new empty
			// directory is created to carry the reparse point.
			if (Directory.Exists(junctionPoint)) {
				if(!overwrite) {
					throw new IOException(AssemblySite.RebuildVector(13951));
				}
			} else {
				Directory.CreateDirectory(junctionPoint);
			}

			using (SafeFileHandle handle = OpenReparsePoint(junctionPoint, EFileAccess.GenericWrite)) {
				// The substitute name is the RebuildVector(14068) prefix followed by the full
				// target path, encoded as UTF-16, so each character takes two bytes.
				byte[] pathBuffer = Encoding.Unicode.GetBytes(AssemblySite.RebuildVector(14068) + Path.GetFullPath(targetDir)); 

				REPARSE_DATA_BUFFER reparseDataBuffer = new REPARSE_DATA_BUFFER();

				reparseDataBuffer.ReparseTag = IO_REPARSE_TAG_MOUNT_POINT;
				// The data length counts the four 2-byte offset and length fields (8 bytes), the
				// path bytes, and two 2-byte terminators: one after the substitute name and one
				// for the empty print name. For a 20-byte path this gives 8 + 20 + 4 = 32.
				reparseDataBuffer.ReparseDataLength = (ushort)(pathBuffer.Length + 12);
				reparseDataBuffer.SubstituteNameOffset = 0;
				reparseDataBuffer.SubstituteNameLength = (ushort)pathBuffer.Length;
				// The print name starts just past the substitute name's terminator and is empty,
				// so with a 20-byte path it sits at offset 22 with length 0.
				reparseDataBuffer.PrintNameOffset = (ushort)(pathBuffer.Length + 2);
				reparseDataBuffer.PrintNameLength = 0;
				// The array must have the 16368 bytes (0x3ff0) declared by SizeConst so
				// StructureToPtr can fill the fixed-size unmanaged layout.
				reparseDataBuffer.PathBuffer = new byte[0x3ff0];
				Array.Copy(pathBuffer, reparseDataBuffer.PathBuffer, pathBuffer.Length);

				// The unmanaged block is sized for the whole struct, but only the header and the
				// used path bytes are passed to the call.
				int inBufferSize = Marshal.SizeOf(reparseDataBuffer);
				IntPtr inBuffer = Marshal.AllocHGlobal(inBufferSize);
				try {
					Marshal.StructureToPtr(reparseDataBuffer, inBuffer, false);

					int bytesReturned;
					// The input size is the 8-byte header
					// (tag, data length, reserved) plus ReparseDataLength, so a 20-byte path sends
					// 8 + 32 = 40 bytes.
					bool result = DeviceIoControl(handle.DangerousGetHandle(), FSCTL_SET_REPARSE_POINT, inBuffer, pathBuffer.Length + 20, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);

					if (!result)
						ThrowLastWin32Error(AssemblySite.RebuildVector(14077));
				} finally {
					Marshal.FreeHGlobal(inBuffer);
				}
			}
		}

		/// <summary>
		/// Deletes a junction point at the specified source directory along with the directory itself.
		/// Does nothing if the junction point does not exist.
		/// </summary>
		/// <remarks>
		/// Only works on NTFS.
		/// </remarks>
		/// <param name="junctionPoint">The junction point path</param>
		public static void Delete(string junctionPoint) {
			// A missing path returns quietly. A plain file at that path throws, since it cannot be
			// a junction.
			if (!Directory.Exists(junctionPoint)) {
				if (File.Exists(junctionPoint))
					throw new IOException(AssemblySite.RebuildVector(14142));

				return;
			}

			// The reparse data is removed first, which leaves an ordinary empty directory that
			// Directory.Delete can then remove.
			using (SafeFileHandle handle = OpenReparsePoint(junctionPoint, EFileAccess.GenericWrite)) {
				REPARSE_DATA_BUFFER reparseDataBuffer = new REPARSE_DATA_BUFFER();

				reparseDataBuffer.ReparseTag = IO_REPARSE_TAG_MOUNT_POINT;
				reparseDataBuffer.ReparseDataLength = 0;
				reparseDataBuffer.PathBuffer = new byte[0x3ff0];

				int inBufferSize = Marshal.SizeOf(reparseDataBuffer);
				IntPtr inBuffer = Marshal.AllocHGlobal(inBufferSize);
				try {
					Marshal.StructureToPtr(reparseDataBuffer, inBuffer, false);

					int bytesReturned;
					// A delete sends only the 8-byte
					// header, holding the tag and a zero data length.
					bool result = DeviceIoControl(handle.DangerousGetHandle(), FSCTL_DELETE_REPARSE_POINT, inBuffer, 8, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);

					if (!result)
						ThrowLastWin32Error(AssemblySite.RebuildVector(14201));
				} finally {
					Marshal.FreeHGlobal(inBuffer);
				}

				try {
					// If this fails, the reparse point is already gone and the path remains as an
					// empty directory. The IOException is rethrown with the original as its inner
					// exception.
					Directory.Delete(junctionPoint);
				} catch (IOException ex) {
					throw new IOException(AssemblySite.RebuildVector(14201), ex);
				}
			}
		}

		/// <summary>
		/// Whether path is a junction point. A path that does not exist, or is not a reparse
		/// point, gives false without being opened.
		/// </summary>
		public static bool Exists(string path) {
			if (!Directory.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0)
				return false;
			using (SafeFileHandle handle = OpenReparsePoint(path, EFileAccess.GenericRead))
				return InternalGetTarget(handle) != null;
		}

		/// <summary>
		/// Gets the target of the specified junction point.
		/// </summary>
		/// <remarks>
		/// Only works on NTFS.
		/// </remarks>
		/// <param name="junctionPoint">The junction point path</param>
		/// <returns>The target of the junction point</returns>
		/// <exception cref="IOException">Thrown when the specified path does not
		/// exist, is invalid, is not a junction point, or some other error occurs
		/// </exception>
		public static string GetTarget(string junctionPoint) {
			using (SafeFileHandle handle = OpenReparsePoint(junctionPoint, EFileAccess.GenericRead)) {
				string target = InternalGetTarget(handle);

				// A path that is not a reparse point and a reparse point of another kind both come
				// back as null, and both are reported here as the same IOException.
				if (target == null)
					throw new IOException(AssemblySite.RebuildVector(14142));

				return target;
			}
		}

		private static string InternalGetTarget(SafeFileHandle handle) {
			// The output buffer holds one full REPARSE_DATA_BUFFER, the header plus the 16368-byte
			// path area, so any path the struct can carry fits.
			int outBufferSize = Marshal.SizeOf(typeof(REPARSE_DATA_BUFFER));
			IntPtr outBuffer = Marshal.AllocHGlobal(outBufferSize);
			try {
				int bytesReturned;
				bool result = DeviceIoControl(handle.DangerousGetHandle(),
					FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0,
					outBuffer, outBufferSize, out bytesReturned, IntPtr.Zero);

				if (!result) {
					int error = Marshal.GetLastWin32Error();
					// This code means the path is an ordinary file or directory. It is returned as
					// null rather than thrown, so GetTarget can raise its own message.
					if (error == ERROR_NOT_A_REPARSE_POINT) {
						return null; // not a junction or doesn't exist
					}
					ThrowLastWin32Error(AssemblySite.RebuildVector(14266));
				}
				REPARSE_DATA_BUFFER reparseDataBuffer = (REPARSE_DATA_BUFFER)Marshal.PtrToStructure(outBuffer, typeof(REPARSE_DATA_BUFFER));

				// Reparse points with any other tag are rejected, so only mount-point data yields
				// a target.
				if (reparseDataBuffer.ReparseTag != IO_REPARSE_TAG_MOUNT_POINT) {
					return null; // not a junction
				}

				// The substitute name is decoded from its byte offset and byte length. The prefix
				// that Create adds is then stripped, so the caller gets a plain path.
				string target = Encoding.Unicode.GetString(reparseDataBuffer.PathBuffer,
					reparseDataBuffer.SubstituteNameOffset, reparseDataBuffer.SubstituteNameLength);

				if (target.StartsWith(AssemblySite.RebuildVector(14068))) {
					target = target.Substring(AssemblySite.RebuildVector(14068).Length);
				}

				return target;
			} finally {
				Marshal.FreeHGlobal(outBuffer);
			}
		}

		private static SafeFileHandle OpenReparsePoint(string reparsePoint, EFileAccess accessMode) {
			// BackupSemantics is required to open a directory handle, and OpenReparsePoint opens
			// the link itself instead of following it to the target. The SafeFileHandle owns the
			// raw handle and closes it when disposed.
			SafeFileHandle handle = new SafeFileHandle(CreateFile(reparsePoint,
				accessMode,
				EFileShare.Read | EFileShare.Write | EFileShare.Delete,
				IntPtr.Zero,
				ECreationDisposition.OpenExisting,
				EFileAttributes.BackupSemantics | EFileAttributes.OpenReparsePoint, IntPtr.Zero),
				true);

			if (Marshal.GetLastWin32Error() != 0) {
				ThrowLastWin32Error(AssemblySite.RebuildVector(14361));
			}

			return handle;
		}

		private static void ThrowLastWin32Error(string message) {
			// The last Win32 error is turned into an HRESULT and then into an exception. That
			// exception is kept as the inner exception, so the OS reason stays behind the message.
			throw new IOException(message, Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
		}

		/// <summary>
		/// The sequential field layout matches the native mount-point reparse buffer: an 8-byte
		/// header, four 2-byte offset and length fields, then the path bytes.
		/// </summary>
		private struct REPARSE_DATA_BUFFER {
			/// <summary>
			/// Reparse point tag. Must be a Microsoft reparse point tag.
			/// </summary>
			public uint ReparseTag;

			/// <summary>
			/// Size, in bytes, of the reparse data in the DataBuffer member.
			/// </summary>
			public ushort ReparseDataLength;

			/// <summary>
			/// Reserved; do not use.
			/// </summary>
			public ushort Reserved;

			/// <summary>
			/// Offset, in bytes, of the substitute name string in the PathBuffer array.
			/// </summary>
			public ushort SubstituteNameOffset;

			/// <summary>
			/// Length, in bytes, of the substitute name string. If this string is null-terminated,
			/// SubstituteNameLength does not include space for the null character.
			/// </summary>
			public ushort SubstituteNameLength;

			/// <summary>
			/// Offset, in bytes, of the print name string in the PathBuffer array.
			/// </summary>
			public ushort PrintNameOffset;

			/// <summary>
			/// Length, in bytes, of the print name string. If this string is null-terminated,
			/// PrintNameLength does not include space for the null character. 
			/// </summary>
			public ushort PrintNameLength;

			/// <summary>
			/// A buffer containing the unicode-encoded path string. The path string contains
			/// the substitute name string and print name string.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16368)]
			public byte[] PathBuffer;
		}

		/// <summary>
		/// The values mirror the Win32 CreateFile constants and are passed to CreateFile unchanged.
		/// </summary>
		private enum ECreationDisposition : uint {
			New = 1u,
			CreateAlways = 2u,
			OpenExisting = 3u,
			OpenAlways = 4u,
			TruncateExisting = 5u,
		}

		[Flags]
		private enum EFileAttributes : uint {
			Readonly = 1u,
			Hidden = 2u,
			System = 4u,
			Directory = 0x00000010,
			Archive = 0x00000020,
			Device = 0x00000040,
			Normal = 0x00000080,
			Temporary = 0x00000100,
			SparseFile = 0x00000200,
			ReparsePoint = 0x00000400,
			Compressed = 0x00000800,
			Offline = 0x00001000,
			NotContentIndexed = 0x00002000,
			Encrypted = 0x00004000,
			WriteThrough = 0x80000000,
			Overlapped = 0x40000000,
			NoBuffering = 0x20000000,
			RandomAccess = 0x10000000,
			SequentialScan = 0x08000000,
			DeleteOnClose = 0x04000000,
			BackupSemantics = 0x02000000,
			PosixSemantics = 0x01000000,
			OpenReparsePoint = 0x00200000,
			OpenNoRecall = 0x00100000,
			FirstPipeInstance = 0x00080000,
		}

		[Flags]
		private enum EFileShare : uint {
			None = 0u,
			Read = 1u,
			Write = 2u,
			Delete = 4u,
		}

		[Flags]
		private enum EFileAccess : uint {
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000,
			GenericExecute = 0x20000000,
			GenericAll = 0x10000000,
		}
	}
}
