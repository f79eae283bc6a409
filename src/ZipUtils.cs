/*
 * Static helpers built on SharpZipLib. They write zip archives from one file, a list of files, or
 * the top-level files of a folder, and extract flat archives. Both UnZip overloads read entries in
 * order, skip any name containing "/" and any target that IsInsideFolder rejects, and copy the
 * rest in 4096-byte chunks. The file-list Zip logs and swallows any exception. UnZip logs a
 * failing entry and moves on, while the single-file Zip and CompressFolder let exceptions reach
 * the caller.
 */
using UnityEngine;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace TELTALIA
{
	public static class ZipUtils
	{
		public static void Zip(string SrcFile, string DstFile)
		{
			FileStream SrcStream = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);
			FileStream DstStream = new FileStream(DstFile, FileMode.Create, FileAccess.Write);
			// The entry is named by the file name alone, so the source's directory is not kept in
			// the archive.
			ZipOutputStream ZipStream = new ZipOutputStream(DstStream);
			byte[] bytes = new byte[4096];
			ZipEntry entry = new ZipEntry(Path.GetFileName(SrcFile));
			ZipStream.PutNextEntry(entry);
			int count = SrcStream.Read(bytes, 0, bytes.Length);
			while (count > 0)
			{
				ZipStream.Write(bytes, 0, count);
				count = SrcStream.Read(bytes, 0, bytes.Length);
			}
			// The zip stream is closed first so the archive is written out before the destination
			// file is closed.
			ZipStream.Close();
			DstStream.Close();
			SrcStream.Close();
		}

		public static void Zip(string[] filenames, string DstFile)
		{
			try
			{
				using (ZipOutputStream s = new ZipOutputStream(File.Create(DstFile)))
				{
					// Level 9 is the strongest compression SharpZipLib offers, trading speed for
					// size.
					s.SetLevel(9);
					byte[] buffer = new byte[4096];

					foreach (string file in filenames)
					{
						ZipEntry entry = new ZipEntry(Path.GetFileName(file));
						// Stamps each entry with the current time, not the file's last write time.
						entry.DateTime = DateTime.Now;
						s.PutNextEntry(entry);
						using (FileStream fs = File.OpenRead(file))
						{
							int sourceBytes;
							// The final pass reads 0 bytes and writes nothing, which ends the loop
							// after the file is fully copied.
							do
							{
								sourceBytes = fs.Read(buffer, 0, buffer.Length);
								s.Write(buffer, 0, sourceBytes);
							} while (sourceBytes > 0);
						}

					}
					s.Finish();
					s.Close();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
			}
		}

		/// <summary>
		/// Appending "/" before GetFullPath normalizes the root with a trailing separator. This
		/// keeps a folder "data" from matching a path inside "data2". The length check rejects a
		/// target equal to the root itself. A target like "out/../x.txt" resolves outside "out" and
		/// returns false.
		/// </summary>
		private static bool IsInsideFolder(string folder, string target)
		{
			string root = Path.GetFullPath(folder + "/");
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(target);
			return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
		}

		/// <summary>
		/// Extracts only top-level entries into DstFolder. Entries containing "/" are skipped, so
		/// subfolders are never recreated, and targets that resolve outside DstFolder are dropped.
		/// </summary>
		public static void UnZip(string SrcFile, string DstFolder)
		{
			FileStream SrcStream = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);
			ZipInputStream Stream = new ZipInputStream(SrcStream);
			ZipEntry entry;
			while ((entry = Stream.GetNextEntry()) != null)
			{
				string filename = entry.Name;
				if (!entry.Name.Contains("/"))
				{
					try
					{
						string target = DstFolder + "/" + filename;
						if (!IsInsideFolder(DstFolder, target))
							continue;
						FileStream DstStream = new FileStream(target, FileMode.Create, FileAccess.Write);
						int count;
						byte[] bytes = new byte[4096];
						do
						{
							// A read on the zip input stream returns only the current entry's data
							// and returns 0 when that entry ends.
							count = Stream.Read(bytes, 0, bytes.Length);
							DstStream.Write(bytes, 0, count);
						} while (count > 0);
						DstStream.Close();
					}
					catch (Exception ex)
					{
						Debug.Log(ex);
					}
				}
			}
			Stream.Close();
			SrcStream.Close();
		}

		public static void UnZip(string SrcFile, string DstFolder, bool setNoBackupFlag)
		{
			FileStream SrcStream = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);
			ZipInputStream Stream = new ZipInputStream(SrcStream);
			ZipEntry entry;
			while ((entry = Stream.GetNextEntry()) != null)
			{
				string filename = entry.Name;
				if (!entry.Name.Contains("/"))
				{
					try
					{
						string target = DstFolder + "/" + filename;
						if (!IsInsideFolder(DstFolder, target))
							continue;
						FileStream DstStream = new FileStream(target, FileMode.Create, FileAccess.Write);
						int count;
						byte[] bytes = new byte[4096];
						do
						{
							count = Stream.Read(bytes, 0, bytes.Length);
							DstStream.Write(bytes, 0, count);
						} while (count > 0);
						DstStream.Close();
					}
					catch (Exception ex)
					{
						Debug.Log(ex);
					}
				}
			}
			Stream.Close();
			SrcStream.Close();
		}

		public static void CompressFolder(string path, string outPathname, string folderName)
		{
			ZipOutputStream s = new ZipOutputStream(File.Create(outPathname));
			s.SetLevel(3); //(0 - store only to 9 - means best compression)
			// For example, folderName "C:\src" has length 6, giving an offset of 7, so
			// "C:\src\a.txt" becomes "a.txt". File paths are assumed to begin with folderName.
			int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);
			// Only files directly in path are listed; subfolders and their files are not added.
			string[] filenames = Directory.GetFiles(path);
			foreach (string file in filenames)
			{
				FileInfo fi = new FileInfo(file);
				string entryName = file.Substring(folderOffset); // Makes the name in zip based on the folder
				entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
				ZipEntry newEntry = new ZipEntry(entryName);
				newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
				// Setting Size ahead lets the entry header record the uncompressed length.
				newEntry.Size = fi.Length;
				s.PutNextEntry(newEntry);

				byte[] buffer = new byte[4096];
				using (FileStream streamReader = File.OpenRead(file))
				{
					StreamUtils.Copy(streamReader, s, buffer);
				}
				// Finishes the current entry before the next PutNextEntry begins a new one.
				s.CloseEntry();
			}
			s.Close();
		}
	}
}
