/*
 * Holds a PNG file as a byte array, either read from disk or passed in, and rewrites its physical
 * pixel density. SetDPI converts dots per inch to dots per meter and walks the chunk list. It
 * overwrites an existing pHYs chunk, or splices a new one in before the first IDAT when none came
 * earlier, and recomputes the CRCs of the chunks it passes with the table-driven CRC-32 below.
 * SavePNG then writes the edited bytes out.
 */
using System;
using System.IO;

namespace Quavobex.DPIConverter.PNGConverter
{
	public class PNG
	{
		/// <summary>
		/// Whole file contents; InsertPHYS swaps in a longer array, so GetBytes returns whichever
		/// array is current when it is called.
		/// </summary>
		byte[] file;
		/// <summary>
		/// Set once a pHYs chunk is met, so that reaching IDAT later does not insert a second one.
		/// </summary>
		bool haspHYs;

		String path;

		/// <summary>
		/// Dots per meter, computed by SetDPI(int, int) and written by both the overwrite path and
		/// the insert path.
		/// </summary>
		int xDPM;
		int yDPM;

		/// <summary>
		/// Lookup table for CRC-32, built by update_crc on first use.
		/// </summary>
		public uint[] crc_table;
		public PNG(String filePath)
		{
			haspHYs = false;

			path = filePath;
			FileStream fs = new FileStream(filePath, FileMode.Open);
			file = new byte[fs.Length];
			fs.Read(file, 0, (int)fs.Length);
			fs.Close();
		}

		public PNG(byte[] data, String filePath)
		{
			haspHYs = false;

			file = data;
			path = filePath;
		}

		public string SavePNG(string mapName)
		{
			// A null or empty path skips the write but is still returned to the caller.
			string outputPath = FilesManager.OpenSaveFileBrowser(mapName, "png");
			
			try
			{
				if (!string.IsNullOrEmpty(outputPath))
				{
					System.IO.File.WriteAllBytes(outputPath, file);
				}
				return outputPath;
			}
			catch(UnauthorizedAccessException)
			{
				PromptManager.AlertPrompt("Your OS is not allowing your map to be saved to this location.\nTry saving to a different folder");
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public byte[] GetBytes()
		{
			return file;
		}

		public void SetDPI(int newXDPI, int newYDPI)
		{
			// If the conversion gives 0.0254 m per inch, 300 DPI becomes 300 × 39.37 = 11811.02,
			// rounded up to 11812.
			xDPM = UnityEngine.Mathf.CeilToInt(newXDPI * (1f / UnitConversion.ConvertDistanceUnit(1f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.meter)));
			yDPM = UnityEngine.Mathf.CeilToInt(newYDPI * (1f / UnitConversion.ConvertDistanceUnit(1f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.meter)));

			// Starts after the 8-byte signature; each pass reads a chunk's length and type, and
			// the loop's i += 4 steps over the CRC so i lands on the next length field.
			for (int i = 8; i + 8 < file.Length; i += 4)
			{
				byte[] sizeArray = new byte[4];
				byte[] identifier = new byte[4];

				int j = i;
				for (int k = 0; j < i + 4; k++, j++)
				{
					sizeArray[k] = file[j];
				}

				i += 4;

				j = i;
				for (int k = 0; j < i + 4; k++, j++)
				{
					identifier[k] = file[j];
				}

				// The length is big-endian and counts only the data bytes.
				int size = (sizeArray[0] << 24) | (sizeArray[1] << 16) | (sizeArray[2] << 8) | (sizeArray[3]);
				string s = string.Format("{0}{1}{2}{3}", (Char)identifier[0], (Char)identifier[1], (Char)identifier[2], (Char)identifier[3]);
				if (s == ("pHYs"))
				{
					haspHYs = true;
					// i points at the type field here, so the overload writes the new values into
					// this chunk's data, and its CRC is then recomputed below.
					SetDPI(i);
				}

				if (s == ("IDAT") && !haspHYs)
				{
					// i - 4 is the IDAT length field, so the new chunk lands directly before it;
					// the loop stops because the array has just been replaced.
					InsertPHYS(i - 4);
					return;
				}

				if (s == ("IEND"))
				{
					// Jumps over IEND's data and, with the loop's +4, its CRC, which is left
					// unchanged.
					i += size + 4;
					continue;
				}

				// The CRC covers the 4 type bytes plus the data, not the length field.
				byte[] chunkData = new byte[(4 + size)];

				for (int o = 0; o < chunkData.Length; o++)
				{
					chunkData[o] = (file[i + o]);
				}

				uint crc32 = update_crc(chunkData);

				i += (size + 4);

				file[i] = (byte)(crc32 >> 24);
				file[i + 1] = (byte)(crc32 >> 16);
				file[i + 2] = (byte)(crc32 >> 8);
				file[i + 3] = (byte)(crc32);
			}
		}

		public void SetDPI(int currentPos)
		{
			// currentPos arrives on the type field; after +3 the writes at +1..+9 fill the 9 data
			// bytes: X and Y as big-endian ints, then unit 1 (meter).
			currentPos += 3;

			file[currentPos + 1] = (byte)(xDPM >> 24);
			file[currentPos + 2] = (byte)(xDPM >> 16);
			file[currentPos + 3] = (byte)(xDPM >> 8);
			file[currentPos + 4] = (byte)(xDPM);
			file[currentPos + 5] = (byte)(yDPM >> 24);
			file[currentPos + 6] = (byte)(yDPM >> 16);
			file[currentPos + 7] = (byte)(yDPM >> 8);
			file[currentPos + 8] = (byte)(yDPM);
			file[currentPos + 9] = 1;
		}

		void InsertPHYS(int idatStartPos)
		{
			// 21 bytes = 4 length + 4 type + 9 data + 4 CRC.
			byte[] newFile = new byte[file.Length + 21];

			int i = 0;
			for (; i < idatStartPos; i++)
			{
				newFile[i] = file[i];
			}

			newFile[idatStartPos] = 0;
			newFile[idatStartPos + 1] = 0;
			newFile[idatStartPos + 2] = 0;
			// Big-endian length 9.
			newFile[idatStartPos + 3] = 9;
			newFile[idatStartPos + 4] = 112; // p
			newFile[idatStartPos + 5] = 72; // H
			newFile[idatStartPos + 6] = 89; // Y
			newFile[idatStartPos + 7] = 115; // s
			newFile[idatStartPos + 8] = (byte)(xDPM >> 24);
			newFile[idatStartPos + 9] = (byte)(xDPM >> 16);
			newFile[idatStartPos + 10] = (byte)(xDPM >> 8);
			newFile[idatStartPos + 11] = (byte)(xDPM);
			newFile[idatStartPos + 12] = (byte)(yDPM >> 24);
			newFile[idatStartPos + 13] = (byte)(yDPM >> 16);
			newFile[idatStartPos + 14] = (byte)(yDPM >> 8);
			newFile[idatStartPos + 15] = (byte)(yDPM);
			newFile[idatStartPos + 16] = 1;

			byte[] chunkData = new byte[13];
			int j = (idatStartPos + 4);
			for (int k = 0; j < (idatStartPos + 17); k++, j++)
			{
				chunkData[k] = (newFile[j]);
			}
			uint crc32 = update_crc(chunkData);

			newFile[idatStartPos + 17] = (byte)(crc32 >> 24);
			newFile[idatStartPos + 18] = (byte)(crc32 >> 16);
			newFile[idatStartPos + 19] = (byte)(crc32 >> 8);
			newFile[idatStartPos + 20] = (byte)(crc32);

			// Everything from the IDAT length field onward shifts 21 bytes later.
			for (i = (idatStartPos); i < file.Length; i++)
			{
				newFile[i + 21] = file[i];
			}

			file = newFile;
		}

		public void make_crc_table()
		{
			crc_table = new uint[256];
			{
				uint c;
				// Each entry is the CRC of one byte value: shift right eight times, XORing in the
				// reflected polynomial 0xEDB88320 whenever the bit shifted out is 1.
				for (int n = 0; n < 256; n++)
				{
					c = (uint)n;
					for (int k = 0; k < 8; k++)
					{
						if ((c & 1) == 1)
						{
							c = (0xedb88320 ^ (c >> 1));
						}
						else
						{
							c = c >> 1;
						}
					}
					crc_table[n] = c;
				}
			}
		}


		public uint update_crc(byte[] buf)
		{
			// Starts at all ones and is inverted at the end, as PNG's CRC-32 requires.
			uint c = 0xffffffff;

			if (crc_table == null)
			{
				make_crc_table();
			}

			for (int n = 0; n < buf.Length; n++)
			{
				c = (crc_table[(int)(c ^ buf[n]) & 0xff] ^ (c >> 8));
			}
			return c ^ 0xffffffff;
		}
	}
}
