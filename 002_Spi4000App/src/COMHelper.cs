/*
 * Gets a COM object that is already running: the class ID or program ID string is turned into a
 * GUID through ole32, then oleaut32 returns the registered active instance.
 */
using System;
using System.Runtime.InteropServices;

namespace Spi4000App
{
	public class COMHelper
	{
		/// <summary>
		/// PreserveSig = false turns a failing HRESULT into a thrown exception.
		/// </summary>
		[DllImport("oleaut32.dll", PreserveSig = false)]
		private static extern void GetActiveObject(ref Guid rclsid, IntPtr pvReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

		[DllImport("ole32.dll")]
		private static extern int CLSIDFromString([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

		public static object getActiveObject(string sClsid)
		{
			Guid rclsid;
			CLSIDFromString(sClsid, out rclsid);
			GetActiveObject(ref rclsid, IntPtr.Zero, out var ppunk);
			return ppunk;
		}
	}
}
