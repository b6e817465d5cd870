/*
 * Two stream helpers: Skip moves the position forward or back within bounds, and Copy moves bytes
 * from one stream to another in 1 KB chunks.
 */
using System;
using System.IO;

public class StreamUtilities
{
    private static int bufferSize = 1024; // 1KB

	public static bool Skip(Stream stream, long bytes = 1, long lowerLimit = 0, long upperLimit = -1)
	{
		long next = stream.Position + bytes;

		// The default upper limit is the last byte index. With Length 10 and Position 8, skipping
		// 2 gives 10, which is past 9, so the method returns false.
		if (upperLimit < 0)
			upperLimit = stream.Length - 1;

		if (next < lowerLimit || next > upperLimit)
			return false;

		stream.Position = next;

		return true;
	}

	public static void Copy(Stream input, Stream output, long bytes = -1)
	{
		if (output == null)
			throw new ArgumentNullException("output");

		byte[] buffer = new byte[bufferSize];
		
		if (bytes < 0)
			bytes = input.Length - input.Position;

		int read;

		while (bytes > 0 && (read = input.Read(buffer, 0, (int) Math.Min(bufferSize, bytes))) > 0)
		{
			output.Write(buffer, 0, read);

			bytes -= read;
		}
	}
}
