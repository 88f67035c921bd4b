/*
 * Reads a stream to its end into a byte array, copying 2048-byte chunks through a MemoryStream.
 */
using System.IO;

namespace GarraRel.Utility.Extensions
{
	public static class StreamExtensions
	{
		public static byte[] GetBytes(this Stream aStream)
		{
			using (var ms = new MemoryStream())
			{
				var buffer = new byte[2048];
				int count;
				// Starts at the stream's current position and stops when Read returns 0; the
				// source stream is neither rewound nor disposed.
				while ((count = aStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, count);
				}
				return ms.ToArray();
			}
		}
	}
}
